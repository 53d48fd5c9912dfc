/*
 * Plugs the stickers feature into the shop as a misc, admin-menu and widget plugin. GetWidgetZones
 * reads storefront zone names from an XML file once into the static cache and adds three admin
 * detail-block zones on every call. GetWidgetViewComponentName then sends those admin zones to
 * "WidgetAdmin" and all others to the sticker view component. ManageSiteMap adds an admin menu
 * branch linking to the records list and the configuration page. Install saves default settings,
 * sets up the data context, activates the widget and loads German resources, while Uninstall
 * reverses the widget, settings and data steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Cms;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Framework.Menu;
using MelveVo.Plugin.Misc.Stickers.Data;
using MelveVo.Plugin.Misc.Stickers.Domain;
using MelveVo.Plugin.Misc.Stickers.Logger;
using MelveVo.Plugin.Misc.Stickers.Services;

namespace MelveVo.Plugin.Misc.Stickers
{
    /// <summary>
    /// Represents the Stickers plugin
    /// </summary>
    public class StickersPlugin : BasePlugin, IMiscPlugin, IAdminMenuPlugin, IWidgetPlugin
    {
        #region Fields

        /// <summary>
        /// Cache key for the zone list read from the XML file; it holds no format placeholders, so
        /// the string.Format call below returns it unchanged.
        /// </summary>
        private const string StickerWidgetsKey = "MelveVo.Stickers.Widget.";


        private readonly IStaticCacheManager _cacheManager;
        private readonly IWebHelper _webHelper;

        #endregion

        #region Ctor

        public StickersPlugin(IStaticCacheManager cacheManager,
            IWebHelper webHelper)
        {
            this._cacheManager = cacheManager;
            this._webHelper = webHelper;
        }

        #endregion



        /// <summary>
        /// Gets a configuration page URL
        /// </summary>
        public override string GetConfigurationPageUrl()
        {
            return $"{_webHelper.GetStoreLocation()}Admin/StickersSettings/Configure";
        }

        #region Methods

        /// <summary>
        /// Gets widget zones where this widget should be rendered
        /// </summary>
        /// <returns>Widget zones</returns>
        public IList<string> GetWidgetZones()
        {
            var cacheKey = string.Format(StickerWidgetsKey);

            // A fresh list is filled from the cached one, so the admin zones added below never
            // change the cached list itself.
            var widgetZones = new List<string>();
            widgetZones.AddRange(_cacheManager.Get(cacheKey, () =>
            {
                // The list starts with an empty zone name, which GetWidgetViewComponentName maps
                // to the sticker view component.
                var zones = new List<string> { "" };
                try
                {
                    // The path is mapped from the site root through the file provider, and the
                    // file is read only when the cache holds no entry for the key.
                    using (var reader = new XmlTextReader(EngineContext.Current.Resolve<INopFileProvider>().MapPath("~/Plugins/Misc.Stickers/Data/WidgetZones.xml")))
                    {
                        // With no resolver set, the reader fetches no external DTDs or entities
                        // that the file references.
                        reader.XmlResolver = null;
                        while (reader.Read())
                        {
                            switch (reader.NodeType)
                            {
                                case XmlNodeType.Element:
                                    break;

                                case XmlNodeType.EndElement:
                                    break;

                                // Only text content counts and element names are ignored, so a
                                // file with two elements holding non-blank text yields two zone
                                // names after the empty one.
                                case XmlNodeType.Text:
                                    if (!string.IsNullOrWhiteSpace(reader.Value))
                                        zones.Add(reader.Value);
                                    break;
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    // If the file is missing or malformed, the error is logged and the names read
                    // so far are returned, and that partial list is what gets cached.
                    EngineContext.Current.Resolve<ILogger>().Error(exc.Message, exc);
                }



                return zones;
            }));

            // These admin zones are appended outside the cache callback, so they appear on every
            // call even when reading the XML failed.
            widgetZones.Add(AdminWidgetZones.ProductDetailsBlock);
            widgetZones.Add(AdminWidgetZones.CategoryDetailsBlock);
            widgetZones.Add(AdminWidgetZones.ManufacturerDetailsBlock);

            return widgetZones;
        }
      
        public string GetWidgetViewComponentName(string widgetZone)
        {
            // Null or blank zones, including the empty entry from GetWidgetZones, fall back to the
            // sticker view component.
            if (string.IsNullOrWhiteSpace(widgetZone))
                return StickerDefaults.ViewComponentName;

             // The match ignores case, so zone names that differ only in letter case still reach
             // the admin component.
             if (widgetZone.Equals(AdminWidgetZones.ProductDetailsBlock, StringComparison.InvariantCultureIgnoreCase) ||
                widgetZone.Equals(AdminWidgetZones.CategoryDetailsBlock, StringComparison.InvariantCultureIgnoreCase) ||
                widgetZone.Equals(AdminWidgetZones.ManufacturerDetailsBlock, StringComparison.InvariantCultureIgnoreCase))
                return "WidgetAdmin";
           
            return StickerDefaults.ViewComponentName;
        }

        public bool HideInWidgetList => false;

        /// <summary>
        /// Manage site map
        /// </summary>
        /// <param name="rootNode">Root node of the site map</param>
        public void ManageSiteMap(SiteMapNode rootNode)
        {
            // Users without the ManageSettings permission get no stickers menu at all.
            if (!EngineContext.Current.Resolve<IPermissionService>().Authorize(StandardPermissionProvider.ManageSettings))
                return;

            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            // Reuses an existing top-level node with system name "Stickers" if present, so that
            // branch is created only when missing.
            var menuItem = rootNode.ChildNodes.FirstOrDefault(x => x.SystemName == "Stickers");
            if (menuItem == null)
            {
                menuItem = new SiteMapNode()
                {
                    Title = "Aufkleber",
                    ControllerName = "",
                    ActionName = "",

                    Visible = true,
                    RouteValues = new RouteValueDictionary() { { "area", null } },
                    SystemName = "Stickers",
                    IconClass = "far fa-dot-circle",
                };
                rootNode.ChildNodes.Add(menuItem);
            }

            var managementMenuItem = new SiteMapNode()
            {
                Title = localizationService.GetResource("Plugins.Misc.Stickers.Configuration.Menu"),
                ControllerName = "",
                ActionName = "",

                Visible = true,
                RouteValues = new RouteValueDictionary() { { "area", null } },
                SystemName = "Stickers.Settings",
                IconClass = "far fa-dot-circle"
            };

            menuItem.ChildNodes.Add(managementMenuItem);


            // The stickers node's children are re-sorted by title after the addition, so the
            // settings entry's position depends on its localized title.
            menuItem.ChildNodes = menuItem.ChildNodes.OrderBy(p => p.Title).ToList();

            // The records and configuration links sit one level deeper, under the settings node,
            // and use fixed Url values rather than controller and action names.
            var recordsMenuItem = new SiteMapNode()
            {
                Title = localizationService.GetResource("Plugins.Misc.Stickers.Records"),
                ControllerName = "",
                ActionName = "",
                Url = "Admin/StickersAdmin/List",

                Visible = true,
                RouteValues = new RouteValueDictionary() { { "area", null } },
                SystemName = "Stickers.Records",
                IconClass = "far fa-dot-circle"
            };
            managementMenuItem.ChildNodes.Add(recordsMenuItem);

            //Data Records
            var dataRecordsMenuItem = new SiteMapNode()
            {
                Title = localizationService.GetResource("Plugins.Misc.Stickers.DataRecords"),
                ControllerName = "",
                ActionName = "",
                Url = "Admin/StickersSettings/Configure",

                Visible = true,
                RouteValues = new RouteValueDictionary() { { "area", null } },
                SystemName = "Stickers.DataRecords",
                IconClass = "far fa-dot-circle"
            };
            managementMenuItem.ChildNodes.Add(dataRecordsMenuItem);
        }

        #endregion

        #region Install / Uninstall


        /// <summary>
        /// Install plugin
        /// </summary>
        public override void Install()
        {
            //settings
            var settings = new StickersSettings
            {
                AllowCustomersToSelectPageSize = true,
                PageSizeOptions = "4, 8, 16",
                PageSize = 4
            };

            // These values are set after the initializer and go into the same SaveSetting call as
            // the paging defaults.
            settings.SerialNumber = "";
            settings.showDebugInfo = false;
            settings.Version = 204;

            EngineContext.Current.Resolve<ISettingService>().SaveSetting(settings);

            // Data context setup runs after the settings are saved and before the widget is
            // activated.
            EngineContext.Current.Resolve<StickersObjectContext>().Install();

            var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
            // Adding the system name to ActiveWidgetSystemNames and saving it makes the widget
            // active right after install.
            widgetSettings.ActiveWidgetSystemNames.Add(PluginDescriptor.SystemName);
            EngineContext.Current.Resolve<ISettingService>().SaveSetting(widgetSettings);

            //locales
            new InstallLocaleResources("de-DE", false).Install();

            // The base install runs last, after settings, data, widget activation and locale
            // resources are in place.
            base.Install();
        }

        /// <summary>
        /// Uninstall plugin
        /// </summary>
        public override void Uninstall()
        {
            // Uninstall first removes the plugin from the active widgets, then deletes its
            // settings, then its data, and calls the base uninstall last.
            var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
            widgetSettings.ActiveWidgetSystemNames.Remove(PluginDescriptor.SystemName);
            EngineContext.Current.Resolve<ISettingService>().SaveSetting(widgetSettings);
            //settings
            EngineContext.Current.Resolve<ISettingService>().DeleteSetting<StickersSettings>();

            //data
            EngineContext.Current.Resolve<StickersObjectContext>().Uninstall();

            base.Uninstall();
        }

        #endregion
    }
}
