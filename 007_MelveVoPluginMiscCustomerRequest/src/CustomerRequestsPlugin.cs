/*
 * Plugs a customer request feature into the admin and public storefront by acting as a widget, an
 * admin menu contributor and an installable plugin. The widget zone list and the zone-to-component
 * mapping work as a pair: admin catalog pages get the admin component, and every other zone gets
 * the public one. When the stored settings are enabled, the zone list also includes each zone
 * named by a cached request type. Install, uninstall and update keep the stored settings and the
 * active-widget list in step with the plugin's presence.
 */
using MelveVo.Plugin.Misc.CustomerRequests.Components;
using MelveVo.Plugin.Misc.CustomerRequests.Components.Admin;
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using MelveVo.Plugin.Misc.CustomerRequests.Logger;
using MelveVo.Plugin.Misc.CustomerRequests.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Seo;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Models.Common;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Framework.Menu;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.CustomerRequests
{
    /// <summary>
    /// Represents the WelviNor customer requests plugin
    /// </summary>
    public class CustomerRequestsPlugin : BasePlugin, IMiscPlugin, IAdminMenuPlugin, IWidgetPlugin
    {
        #region Fields

        private readonly IWorkContext _workContext;
        private readonly IWebHelper _webHelper;
        /// <summary>
        /// Settings object read each time zones are requested, so its Enabled flag decides whether
        /// the request-type zones are offered.
        /// </summary>
        private readonly CustomerRequestsSettings _customerRequestSettings;

        #endregion
        #region Ctor

        public CustomerRequestsPlugin(IWorkContext workContext,
            IWebHelper webHelper,
            CustomerRequestsSettings customerRequestSettings)
        {
            _workContext = workContext;
            _webHelper = webHelper;
            _customerRequestSettings = customerRequestSettings;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets a configuration page URL
        /// </summary>
        public override string GetConfigurationPageUrl()
        {
            // The store location is expected to end with a slash, so the admin path is appended
            // directly.
            return $"{_webHelper.GetStoreLocation()}Admin/CustomerRequestSettings/Configure";
        }

        /// <summary>
        /// Returns widget zones where this widget should be rendered
        /// </summary>
        /// <returns>Widget zones</returns>
        public async Task<IList<string>> GetWidgetZonesAsync()
        {
            // The three admin catalog blocks are always listed, even when the feature is disabled,
            // so the admin component can still render on product, category and manufacturer pages.
            var widgetZones = new List<string>
            {
                AdminWidgetZones.ProductDetailsBlock,
                AdminWidgetZones.CategoryDetailsBlock,
                AdminWidgetZones.ManufacturerDetailsBlock
            };
            if (_customerRequestSettings.Enabled)
            {
                // Resolved here from the engine rather than injected; it is only needed when the
                // feature is enabled.
                var service = EngineContext.Current.Resolve<ICustomerRequestProcessingService>();
                // Each request type names the widget zone it renders in. Distinct removes repeats
                // among types, so two types sharing one zone add that zone once.
                widgetZones.AddRange((await service.GetAllRequestTypeCachedAsync()).Select(c => c.Widget).Distinct().ToList());
                widgetZones.Add("render_customer_request");
                widgetZones.Add("admin_order_details_top");
            }

            return widgetZones;
        }

        public Type GetWidgetViewComponent(string widgetZone)
        {
            // A null, empty or blank zone falls back to the public component instead of reaching
            // the comparisons below.
            if (string.IsNullOrWhiteSpace(widgetZone))
            {
                return typeof(CustomerRequestsViewComponent);
            }

            // Matching ignores case, so "Admin_Product_Details_Block"-style variants of the three
            // admin zones still map to the admin component; every other zone, including the
            // request-type zones, gets the public one.
            if (widgetZone.Equals(AdminWidgetZones.ProductDetailsBlock, StringComparison.InvariantCultureIgnoreCase) ||
                widgetZone.Equals(AdminWidgetZones.CategoryDetailsBlock, StringComparison.InvariantCultureIgnoreCase) ||
                widgetZone.Equals(AdminWidgetZones.ManufacturerDetailsBlock, StringComparison.InvariantCultureIgnoreCase))
            {
                return typeof(CustomerRequestsAdminViewComponent);
            }
            else
                return typeof(CustomerRequestsViewComponent);
        }

        /// <summary>
        /// Gets a value indicating whether to hide this plugin on the widget list page in the admin area
        /// </summary>
        public bool HideInWidgetList => false;

        /// <summary>
        /// Manage site map
        /// </summary>
        /// <param name="rootNode">Root node</param>
        public async Task ManageSiteMapAsync(SiteMapNode rootNode)
        {
            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();

            // Users with the manage-settings permission get the full menu. Otherwise, only a
            // current vendor gets the history entry, and everyone else gets no entries.
            if (await EngineContext.Current.Resolve<IPermissionService>().AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            {
                // The company node is shared by name, so several plugins can hang their entries
                // under one parent; it is created only when no root child matches.
                var companyNode = rootNode.ChildNodes.FirstOrDefault(x => x.SystemName == TestDataPlugin.CompanyMenuSystemName);
                if (companyNode == null)
                {
                    companyNode = new SiteMapNode()
                    {
                        Title = "WelviNor",
                        ControllerName = "",
                        ActionName = "",
                        Visible = true,
                        RouteValues = new RouteValueDictionary() { { "area", null } },
                        SystemName = "WelviNor",
                        IconClass = "fa-bookmark"
                    };
                    rootNode.ChildNodes.Add(companyNode);
                }

                var pluginNode = new SiteMapNode()
                {
                    Title = await localizationService.GetResourceAsync("Plugins.WelviNor.CustomerRequests.Menu"),
                    ControllerName = "",
                    ActionName = "",
                    Visible = true,
                    RouteValues = new RouteValueDictionary() { { "area", null } },
                    SystemName = "WelviNor.CustomerRequests",
                    IconClass = "fa-puzzle-piece"
                };
                companyNode.ChildNodes.Add(pluginNode);
                // Children are re-sorted by localized title after each insertion, so this plugin's
                // position under the company node depends on the current language.
                companyNode.ChildNodes = companyNode.ChildNodes.OrderBy(p => p.Title).ToList();

                //Customer Requests history
                var tempNode1 = new SiteMapNode()
                {
                    Title = await localizationService.GetResourceAsync("Plugins.WelviNor.CustomerRequests.CustomerRequestHistory"),
                    ControllerName = "",
                    ActionName = "",
                    Url = "/Admin/CustomerRequestAdmin/List",
                    Visible = true,
                    RouteValues = new RouteValueDictionary() { { "area", null } },
                    SystemName = "WelviNor.CustomerRequests.History",
                    IconClass = "far fa-dot-circle"
                };
                pluginNode.ChildNodes.Add(tempNode1);

                //Request Types
                var tempNode3 = new SiteMapNode()
                {
                    Title = await localizationService.GetResourceAsync("Plugins.WelviNor.CustomerRequests.RequestType"),
                    ControllerName = "",
                    ActionName = "",
                    Url = "/Admin/RequestType/List",
                    Visible = true,
                    RouteValues = new RouteValueDictionary() { { "area", null } },
                    SystemName = "WelviNor.CustomerRequests.RequestTypes",
                    IconClass = "far fa-dot-circle"
                };
                pluginNode.ChildNodes.Add(tempNode3);

                //Configuration
                var tempNode4 = new SiteMapNode()
                {
                    Title = await localizationService.GetResourceAsync("Plugins.WelviNor.CustomerRequests.Configuration"),
                    ControllerName = "",
                    ActionName = "",
                    Url = "/Admin/CustomerRequestSettings/Configure",
                    Visible = true,
                    RouteValues = new RouteValueDictionary() { { "area", null } },
                    SystemName = "WelviNor.CustomerRequests.Configuration",
                    IconClass = "far fa-dot-circle"
                };
                pluginNode.ChildNodes.Add(tempNode4);
            }
            else if (await _workContext.GetCurrentVendorAsync() != null)
            {
                // Vendors see only the request history, added under an existing Configuration
                // node; if that node is absent, nothing is added.
                var vendorpluginNode = rootNode.ChildNodes.FirstOrDefault(x => x.SystemName == "Configuration");
                if (vendorpluginNode != null)
                {
                    var pluginNode = vendorpluginNode.ChildNodes;
                    //Customer Requests history
                    var tempNode1 = new SiteMapNode()
                    {
                        Title = await localizationService.GetResourceAsync("Plugins.WelviNor.CustomerRequests.CustomerRequestHistory"),
                        ControllerName = "",
                        ActionName = "",
                        Url = "/Admin/CustomerRequestAdmin/List",
                        Visible = true,
                        RouteValues = new RouteValueDictionary() { { "area", null } },
                        SystemName = "WelviNor.CustomerRequests.History",
                        IconClass = "far fa-dot-circle"
                    };
                    pluginNode.Add(tempNode1);
                }
            }
        }

        /// <summary>
        /// Install plugin
        /// </summary>
        public override async Task InstallAsync()
        {
            //locales
            await InstallLocaleResources.InstallAsync();

            //settings
            var settingService = EngineContext.Current.Resolve<ISettingService>();
            // Defaults written on install. The version is set to the same value UpdateAsync raises
            // older settings to, so a fresh install needs no update step.
            await settingService.SaveSettingAsync(new CustomerRequestsSettings
            {
                Enabled = true,
                SerialNumber = "",
                showDebugInfo = false,
                ProductDetailsPictureSize = 300,
                Version = 210
            });

            var widgetSetting = EngineContext.Current.Resolve<WidgetSettings>();
            // The containment check keeps the system name from being added twice when install runs
            // against already-active widget settings.
            if (!widgetSetting.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
            {
                widgetSetting.ActiveWidgetSystemNames.Add(PluginDescriptor.SystemName);
                await settingService.SaveSettingAsync(widgetSetting);
            }

            // The base call runs last, after locales and settings are in place.
            await base.InstallAsync();
        }

        /// <summary>
        /// Uninstall plugin
        /// </summary>
        public override async Task UninstallAsync()
        {
            //locales
            await InstallLocaleResources.UnInstallAsync("FN.CustomerRequests");

            var settingService = EngineContext.Current.Resolve<ISettingService>();

            // Stored settings are removed before the widget list is touched, so a later reinstall
            // starts from the install defaults.
            await settingService.DeleteSettingAsync<CustomerRequestsSettings>();

            var widgetSetting = EngineContext.Current.Resolve<WidgetSettings>();
            // The settings are saved only when the name was present, avoiding a write when the
            // widget was already inactive.
            if (widgetSetting.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
            {
                widgetSetting.ActiveWidgetSystemNames.Remove(PluginDescriptor.SystemName);
                await settingService.SaveSettingAsync(widgetSetting);
            }
            await base.UninstallAsync();
        }

        /// <summary>
        /// Update method
        /// </summary>
        ///  <param name="currentVersion">Current version</param>
        ///<param name="targetVersion">Target version</param>
        public override async Task UpdateAsync(string currentVersion, string targetVersion)
        {
            var settingService = EngineContext.Current.Resolve<ISettingService>();
            //settings
            var settings = EngineContext.Current.Resolve<CustomerRequestsSettings>();
            // Only versions below 210 are raised; for example, a stored 200 becomes 210 and is
            // saved, while 210 or higher is left untouched. The version arguments passed in are
            // not consulted.
            if (settings.Version < 210)
            {
                settings.Version = 210;
                await settingService.SaveSettingAsync(settings);
            }
        }
        #endregion

    }
}
