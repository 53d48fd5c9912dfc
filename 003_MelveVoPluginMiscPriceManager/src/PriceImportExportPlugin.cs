/*
 * Connects the price manager to the nopCommerce plugin lifecycle and to the admin menu. Install
 * saves a PriceManagerSettings object with default choices and adds locale resources through
 * InstallLocaleResources. Uninstall deletes those settings and removes the resources. Both then
 * call the base implementation. ManageSiteMap runs while the admin menu is built. It places a
 * Price Manager entry under a "WelviNor" group node and creates that node if it is absent. It adds
 * nothing for users who lack product-management permission. The configuration URL and the menu
 * entry lead to the same settings page.
 */
using MelveVo.Plugin.Misc.PriceManager.Core;
using MelveVo.Plugin.Misc.PriceManager.Logger;
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Services.Common;
using Nop.Services.Localization;
using Nop.Web.Framework.Menu;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;

namespace MelveVo.Plugin.Misc.PriceManager
{
    public class PriceImportExportPlugin : BasePlugin, IMiscPlugin, IAdminMenuPlugin
    {
        private readonly IWebHelper _webHelper;
        private readonly ISettingService _settingService;
        public PriceImportExportPlugin(IWebHelper webHelper, ISettingService settingService)
        {
            this._webHelper = webHelper;
            _settingService = settingService;
        }
        public override string GetConfigurationPageUrl()
        {
            // GetStoreLocation returns the store root URL with a trailing slash, so the admin path
            // is appended without a separator.
            return string.Format("{0}Admin/PriceManagerSettings/Configure", _webHelper.GetStoreLocation());
        }
        public void ManageSiteMap(SiteMapNode rootNode)
        {
            var permissionservice = EngineContext.Current.Resolve<IPermissionService>();
            // When this check fails, the method returns before touching the root node, so neither
            // the group nor the entry is added.
            if (!permissionservice.Authorize(StandardPermissionProvider.ManageProducts))
                return;
            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            // The group node is found by SystemName, so anything else that adds children under
            // "WelviNor" shares one node instead of creating a duplicate.
            SiteMapNode siteMapPluginNode = rootNode.ChildNodes.FirstOrDefault(x => x.SystemName == "WelviNor");
            if (siteMapPluginNode == null)
            {
                siteMapPluginNode = new SiteMapNode
                {
                    Title = localizationService.GetResource("WelviNor"),
                    ControllerName = "",
                    ActionName = "",
                    Visible = true,
                    RouteValues = new RouteValueDictionary() { { "area", null } },
                    SystemName = "WelviNor",
                    IconClass = "fa-genderless"
                };
                rootNode.ChildNodes.Add(siteMapPluginNode);
            }
            // The Url is relative and matches the path in GetConfigurationPageUrl without the
            // store location prefix.
            var siteMapNode = new SiteMapNode()
            {
                Title = localizationService.GetResource("Admin.PriceManager"),
                ControllerName = "",
                ActionName = "",
                Url = "Admin/PriceManagerSettings/Configure",
                Visible = true,
                RouteValues = new RouteValueDictionary() { { "area", null } },
                SystemName = "Price Manager",
                IconClass = "fa-genderless"
            };
            siteMapPluginNode.ChildNodes.Add(siteMapNode);
            // The children are re-sorted by title after each add and the list is replaced. The
            // group therefore stays alphabetical however many entries are added.
            siteMapPluginNode.ChildNodes = siteMapPluginNode.ChildNodes.OrderBy(p => p.Title).ToList();
        }
        public override void Install()
        {
            // With these defaults, import matches products by Id and both reads and writes the
            // main Price at tier quantity 1. Results round to 2 digits, and only UpdatePrice is
            // switched on. The other update flags keep false.
            var settings = new PriceManagerSettings
            {
                SerialNumber = string.Empty,
                showDebugInfo = false,
                MassUpdateToPriceKey = PriceKey.Price,
                MassUpdateToTierQuantity = 1,
                AnotherSourcePricing = false,
                MassUpdateFromPriceKey = PriceKey.Price,
                MassUpdateFromTierQuantity = 1,
                RoundingXNumberOfDigits = 2,
                ImportProductKey = ProductKey.Id,
                ImportRoundingXNumberOfDigits = 2,
                ImportToPriceKey = PriceKey.Price,
                ImportToTierQuantity = 1,
                ImportFromPriceKey = PriceKey.Price,
                ImportFromTierQuantity = 1,
                UpdatePrice = true
            };

            _settingService.SaveSetting(settings);
            var localeResource = new InstallLocaleResources("PriceImportExport");
            localeResource.Install();

            base.Install();
        }
        public override void Uninstall()
        {
            // Removes the stored PriceManagerSettings values, so a later Install starts again from
            // the defaults above.
            _settingService.DeleteSetting<PriceManagerSettings>();
            var localeResource = new InstallLocaleResources("PriceImportExport");
            localeResource.UnInstall("Admin.Misc.");

            base.Uninstall();
        }
    }
}
