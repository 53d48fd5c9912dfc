/*
 * Adds an extra tab link to the admin tab strips of the product, category and manufacturer edit
 * pages. It stops early unless the event has an HTML helper, the strip name is one of those three
 * model names, the plugin is found installed, and the view model has the matching type and a
 * nonzero id. It then builds a script that appends a link and an empty content container to the
 * strip and adds it to the event's render blocks.
 */
using System;
using System.Text;
using Microsoft.AspNetCore.Html;
using Nop.Core;
using Nop.Core.Data;
using Nop.Core.Domain.Customers;
using Nop.Core.Infrastructure;
using Nop.Core.Plugins;
using MelveVo.Plugin.Misc.Stickers.Logger;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Plugins;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Events;

namespace MelveVo.Plugin.Misc.Stickers
{
    public class AdminTabStripCreatedEventConsumer : IConsumer<AdminTabStripCreated>
    {
        public void HandleEvent(AdminTabStripCreated eventMessage)
        {
            if (eventMessage?.Helper == null)
                return;

            if (string.IsNullOrWhiteSpace(eventMessage.TabStripName))
                return;

            // The strip name must match the model class name exactly, since string.Equals here is
            // ordinal and case-sensitive.
            if (!eventMessage.TabStripName.Equals(nameof(ProductModel)) &&
                !eventMessage.TabStripName.Equals(nameof(CategoryModel)) &&
                !eventMessage.TabStripName.Equals(nameof(ManufacturerModel)))
                return;

            var tabStripName = eventMessage.TabStripName;

            var pluginDescriptor = EngineContext.Current.Resolve<IPluginFinder>().GetPluginDescriptorBySystemName(PluginLog.SystemName, LoadPluginsMode.InstalledOnly);
            if (pluginDescriptor == null || !pluginDescriptor.Installed)
                return;

            var dataRowName = string.Empty;
            var dataId = 0;
            if (tabStripName.Equals(nameof(ProductModel)))
            {
                // A view model of another type ends the handler, so no tab is added.
                if (!(eventMessage.Helper.ViewData.Model is ProductModel productModel))
                    return;
                dataRowName = "Product";
                dataId = productModel.Id;
            }

            if (tabStripName.Equals(nameof(CategoryModel)))
            {
                if (!(eventMessage.Helper.ViewData.Model is CategoryModel categoryModel))
                    return;
                dataRowName = "Category";
                dataId = categoryModel.Id;
            }

            if (tabStripName.Equals(nameof(ManufacturerModel)))
            {
                if (!(eventMessage.Helper.ViewData.Model is ManufacturerModel manufacturerModel))
                    return;
                dataRowName = "Manufacturer";
                dataId = manufacturerModel.Id;
            }

            // A zero id ends here, so no link to an Edit/0 URL is built.
            if (dataId == 0)
                return;

            // The localized text is escaped for a JavaScript string because it is placed inside
            // the single-quoted literals of the script.
            var linkText = System.Web.HttpUtility.JavaScriptStringEncode(EngineContext.Current.Resolve<ILocalizationService>().GetResource("Admin.Header.AdminArea"));
            // For example, product 15 gives /Admin/Product/Edit/15.
            var link = $"/Admin/{dataRowName}/Edit/{dataId}";
            var stickersTabName = "stickers-tab";
            var orderCustomLink = $"<a id=\"{stickersTabName}\" href=\"{link}\">{linkText}</a>";
            var stickersTableCustomLink = $"<div id=\"{stickersTabName}-content\"></div>";

            var sb = new StringBuilder();
            sb.AppendLine("<script type=\"text/javascript\">");
            // The selector treats the tab strip name as the element id.
            sb.AppendLine($"$(document).ready(function() {{$('#{tabStripName}').append('{orderCustomLink}');}});");
            sb.AppendLine($"$(document).ready(function() {{$('#{tabStripName}').append('{stickersTableCustomLink}');}});");
            sb.AppendLine($"$(document).ready(function() {{$('#{tabStripName}').find('#{stickersTabName}').show();}});");
            sb.AppendLine("</script>");
            eventMessage.BlocksToRender.Add(new HtmlString(sb.ToString()));
        }
    }
}
