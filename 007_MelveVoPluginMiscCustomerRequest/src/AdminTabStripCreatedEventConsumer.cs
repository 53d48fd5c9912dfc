/*
 * Adds an extra tab to the admin edit pages for products, categories and manufacturers. When a tab
 * strip is created, the handler reads the entity type and Id from the page's view model and builds
 * the tab markup from PluginLog format strings plus a localized title. It then adds a jQuery ready
 * script that appends the tab to the page's blocks to render.
 */
using System;
using System.Text;
using MelveVo.Plugin.Misc.CustomerRequests.Logger;
using Microsoft.AspNetCore.Html;
using Nop.Core.Infrastructure;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Events;

namespace MelveVo.Plugin.Misc.CustomerRequests
{
    public class AdminTabStripCreatedEventConsumer : IConsumer<AdminTabStripCreated>
    {
        public void HandleEvent(AdminTabStripCreated eventMessage)
        {
            // Without a helper there is no view model to read, so the event is ignored.
            if (eventMessage?.Helper == null)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(eventMessage.TabStripName))
            {
                return;
            }

            // Only these three tab strips get the extra tab; any other strip name returns here.
            if (!eventMessage.TabStripName.Equals(TabStripNames.Product) &&
                !eventMessage.TabStripName.Equals(TabStripNames.Category) &&
                !eventMessage.TabStripName.Equals(TabStripNames.Manufacturer))
            {
                return;
            }


            var tabNameValue = eventMessage.TabStripName;
            var entityName = string.Empty;
            var entityId = 0;

            // Each branch casts the view model; if the cast fails, entityName stays empty and
            // entityId stays 0.
            if (tabNameValue.Equals(TabStripNames.Product))
            {
                var model = eventMessage.Helper.ViewData.Model as ProductModel;
                if (model != null)
                {
                    entityName = PluginLog.EntityProduct;
                    entityId = model.Id;
                }
            }

            if (tabNameValue.Equals(TabStripNames.Category))
            {
                var model = eventMessage.Helper.ViewData.Model as CategoryModel;
                if (model != null)
                {
                    entityName = PluginLog.EntityCategory;
                    entityId = model.Id;
                }
            }

            if (tabNameValue.Equals(TabStripNames.Manufacturer))
            {
                var model = eventMessage.Helper.ViewData.Model as ManufacturerModel;
                if (model != null)
                {
                    entityName = PluginLog.EntityManufacturer;
                    entityId = model.Id;
                }
            }

            // Stops when no model matched or the model's Id is 0, so no tab is added in either
            // case.
            if (entityId == 0)
            {
                return;
            }

            // The service is resolved from the engine container on each call rather than injected.
            var locService = EngineContext.Current.Resolve<ILocalizationService>();

            var tabsTitle = locService.GetResource(PluginLog.TabsTitleLocalesKey);
            // Fills {0} with the entity name and {1} with the Id; a product with Id 15 passes
            // PluginLog.EntityProduct and 15.
            var tabsContent = string.Format(PluginLog.TabsContentLocalesKey, entityName, entityId);
            var divName = PluginLog.DivName;

            // Placeholder positions are divName at {0}, content at {1} and title at {2}.
            var tabsShortCode = string.Format(PluginLog.TabsShortCodeBegin, divName, tabsContent, tabsTitle);
            var tabsShortCodeLink = string.Format(PluginLog.TabsShortCodeLinkBegin, divName);

            var sb = new StringBuilder();
            // The script runs on document ready, so the tab strip elements exist before anything
            // is appended.
            sb.AppendLine("<script  type=\"text/javascript\">$(document).ready(function () {");
            sb.AppendLine("$(\"#" + tabNameValue + "-edit\").append(\"" + tabsShortCode + "\");");
            sb.AppendLine("$(\"#" + tabNameValue + "\").append(\"" + tabsShortCodeLink + "\");");
            // Appends divName as the link text, then closes the anchor and list item.
            sb.AppendLine("$(\"#" + tabNameValue + "\").append(\"" + divName + "</a></li>\");");
            sb.AppendLine("});</script>");

            // Added to BlocksToRender so the script is output with the tab strip.
            eventMessage.BlocksToRender.Add(new HtmlString(sb.ToString()));
        }
    }
}
