/*
 * Adds a card linking to bound articles on the admin edit pages for products, categories,
 * manufacturers and customers. HandleEvent receives each admin tab strip event and keeps only
 * those four tab strip names. It then checks through the plugin service that the plugin is
 * installed and reads the entity id from the page's view model. Finally it appends an HTML block
 * to the event's render list. The localization and plugin services are resolved from the engine
 * container on every call, since the class has no constructor dependencies.
 */
using System;
using System.Text;
using Microsoft.AspNetCore.Html;
using MelveVo.Plugin.Misc.Articles.Logger;
using Nop.Core.Infrastructure;
using Nop.Services.Plugins;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Areas.Admin.Models.Customers;
using Nop.Web.Framework.Events;

namespace MelveVo.Plugin.Misc.Articles
{
    public class AdminTabStripCreatedEventConsumer : IConsumer<AdminTabStripCreated>
    {
        public void HandleEvent(AdminTabStripCreated eventMessage)
        {
            #region Проверка tams

            // The null-conditional also covers a null event message, which yields a null helper
            // and an early return.
            var helper = eventMessage?.Helper;
            if (helper == null)
                return;
            if (String.IsNullOrWhiteSpace(eventMessage.TabStripName))
                return;

            #region Проверка на необходиомость вывода инфы по MelveVo

            //ProductDetails, CategoryDetails, ManufacturerDetails, CustomerDetails
            if (!eventMessage.TabStripName.Equals("product-edit") && !eventMessage.TabStripName.Equals("category-edit") &&
                !eventMessage.TabStripName.Equals("manufacturer-edit") && !eventMessage.TabStripName.Equals("customer-edit"))
                return;

            #endregion


            #endregion

            #region Проверка на привязку статей к определённым страницам

            //ProductDetails, CategoryDetails, ManufacturerDetails, CustomerDetails
            var tsName = eventMessage.TabStripName;
            //проверка плагина на установку
            var plugin = EngineContext.Current.Resolve<IPluginService>().GetPluginDescriptorBySystemName<IPlugin>(PluginLog.SystemName, LoadPluginsMode.InstalledOnly);
            // The lookup already asks for installed plugins only, and the Installed flag is
            // checked again on whatever descriptor comes back.
            if (plugin == null || !plugin.Installed)            
                return;

            // These stay empty and zero when the view model is not of the type expected for the
            // tab strip, so the id check below ends the method.
            var page = "";
            int id = 0;

            //ProductDetails
            if (tsName.Equals("product-edit"))
            {
                // The pattern match tests the model type and binds it in one step, so a mismatched
                // model silently leaves page and id unset.
                if (eventMessage.Helper.ViewData.Model is ProductModel model)
                {
                    page = "Product";
                    id = model.Id;
                }
            }
            //CategoryDetails
            if (tsName.Equals("category-edit"))
            {
                if (eventMessage.Helper.ViewData.Model is CategoryModel model)
                {
                    page = "Category";
                    id = model.Id;
                }
            }
            //ManufacturerDetails
            if (tsName.Equals("manufacturer-edit"))
            {
                if (eventMessage.Helper.ViewData.Model is ManufacturerModel model)
                {
                    page = "Manufacturer";
                    id = model.Id;
                }
            }
            //CustomerDetails
            if (tsName.Equals("customer-edit"))
            {
                if (eventMessage.Helper.ViewData.Model is CustomerModel model)
                {
                    page = "Customer";
                    id = model.Id;
                }
            }

            //если id == 0, выходим
            if (id == 0)
                return;

            //подключаем локалайзер
            var _localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            var articlesLinkText = _localizationService.GetResource("Plugins.Misc.Articles.BoundArticlesLink");
            // For a product with id 15 this yields
            // "Admin/ArticlesAdmin/Configure?type=Product&&id=15".
            var urlFormat = $"Admin/ArticlesAdmin/Configure?type={page}&&id={id}";
            //если заказчик, то немного по-другому
            if (page == "Customer")
                urlFormat = $"Admin/ArticlesAdmin/default?type={page}&&id={id}";
            // The localized link text is inserted as is, without HTML encoding.
            var urlAddress = $"<a href = '{urlFormat}'>";
            var htmlLink = $"{urlAddress}{articlesLinkText}</a>";

            #endregion

            #region Создаём блок для вывода

            //создаём header_class для определения по какому классу будет считываться разметка в AdminArticlesEntityMap.js
            var blockheaderClass = $"ZENDATRA_{page}_Articles_BlockHeader";

            var blockStringBuilder = new StringBuilder();
            blockStringBuilder.AppendLine("<div class='card card-default'>");
            blockStringBuilder.AppendLine("<div class='card-header'>Статьи Fox-NET->");
            blockStringBuilder.AppendLine($"<span class='{blockheaderClass}'>{htmlLink}</span>");
            blockStringBuilder.AppendLine("</div></div>");

            // Wrapping the markup in HtmlString makes the view render it as raw HTML rather than
            // escaping it.
            eventMessage.BlocksToRender.Add(new HtmlString(blockStringBuilder.ToString()));
            #endregion

        }
    }
}
