/*
 * Registers the sticker plugin with the Nop host as a misc, widget and admin-menu plugin and wires
 * its settings into those roles. GetWidgetZonesAsync builds the zone list from the settings'
 * top-menu zone and a widget-zones XML file, caches that part under one key, and then appends the
 * three admin detail zones on every call. GetWidgetViewComponent maps each zone back to one of
 * three view components. ManageSiteMapAsync adds admin menu nodes only for users who may manage
 * settings. InstallAsync and UninstallAsync write or remove the settings and the widget
 * activation, and UpdateAsync migrates sticker records from version 300 and raises the stored
 * settings Version to 303.
 */
using MelveVo.Plugin.Misc.StickerManager.Components;
using MelveVo.Plugin.Misc.StickerManager.Components.Admin;
using MelveVo.Plugin.Misc.StickerManager.Domain;
using MelveVo.Plugin.Misc.StickerManager.Infrastructure.Cache;
using MelveVo.Plugin.Misc.StickerManager.Logger;
using MelveVo.Plugin.Misc.StickerManager.Models;
using MelveVo.Plugin.Misc.StickerManager.Services;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Common;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Framework.Menu;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;

namespace MelveVo.Plugin.Misc.StickerManager
{
    /// <summary>
    /// Dependencies come in through the constructor. UpdateAsync changes Version on the settings
    /// instance it was given and saves that same instance.
    /// </summary>
    public class StickerManagerPlugin : BasePlugin, IMiscPlugin, IWidgetPlugin, IAdminMenuPlugin
    {
        #region Fields

        private readonly IStaticCacheManager _staticCacheManager;
        private readonly IWebHelper _webHelper;
        /// <summary>
        /// Read by zone listing, component selection and migration. Its TopMenuWidgetZone decides
        /// which zone gets the top-menu component.
        /// </summary>
        private readonly StickerManagerSettings _stickerManagerSettings;

        #endregion

        #region Ctor

        public StickerManagerPlugin(IStaticCacheManager staticCacheManager,
            IWebHelper webHelper, StickerManagerSettings stickerManagerSettings)
        {
            _staticCacheManager = staticCacheManager;
            _webHelper = webHelper;
            _stickerManagerSettings = stickerManagerSettings;
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Gets a configuration page URL
        /// </summary>
        public override string GetConfigurationPageUrl()
        {
            // The two parts are joined with no separator, so the constant must already fit the
            // form of the store location.
            return $"{_webHelper.GetStoreLocation()}{StickerPluginConstant.ConfigurationUrl}";
        }

        /// <summary>
        ///     Gets a list of widget zones
        /// </summary>
        /// <returns>List of widget zones</returns>
        public async Task<IList<string>> GetWidgetZonesAsync()
        {
            // The cached entry holds only the settings and file zones. Changes to
            // TopMenuWidgetZone or to the XML file take effect only after the entry under this key
            // is removed.
            var cacheKey = _staticCacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.Stickers_Widget_CacheKey);
            // A new list is filled from the cached one, so the admin zones added below never
            // change the cached list itself.
            var cashedWidgets = new List<string>();
            cashedWidgets.AddRange(await _staticCacheManager.GetAsync(cacheKey, async () =>
            {
                var widgetZones = new List<string>();
                // A blank top-menu setting adds no zone, so only file zones and admin zones
                // remain.
                if (!string.IsNullOrWhiteSpace(_stickerManagerSettings.TopMenuWidgetZone))
                {
                    widgetZones.Add(_stickerManagerSettings.TopMenuWidgetZone);
                }

                // A missing or malformed file is logged rather than thrown. The zones gathered
                // before the failure are returned and cached like any other result.
                try
                {
                    // The path is the plugin log folder joined with the widget-zones file name,
                    // mapped to a physical path by the file provider.
                    using (var reader = new XmlTextReader(EngineContext.Current.Resolve<INopFileProvider>().MapPath(PluginLog.Folder + PluginLog.WidgetZonesFile)))
                    {
                        while (reader.Read())
                        {
                            var xmlType = reader.NodeType;
                            switch (xmlType)
                            {
                                // Every non-blank text node anywhere in the document becomes a
                                // zone name, whatever element holds it; attribute values are
                                // ignored. For example, <zones><z>home_page_top</z></zones> yields
                                // one zone. Duplicates are not removed, so a name that also equals
                                // TopMenuWidgetZone appears twice.
                                case XmlNodeType.Text:
                                    if (!string.IsNullOrWhiteSpace(reader.Value))
                                        widgetZones.Add(reader.Value);
                                    break;
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    await EngineContext
                        .Current
                        .Resolve<Nop.Services.Logging.ILogger>()
                        .ErrorAsync(e.Message, e);
                }

                return widgetZones;
            }));

            // These are added outside the cached delegate, so the admin zones are present even
            // when the file fails or the cache entry is stale.
            cashedWidgets.Add(AdminWidgetZones.ProductDetailsBlock);
            cashedWidgets.Add(AdminWidgetZones.CategoryDetailsBlock);
            cashedWidgets.Add(AdminWidgetZones.ManufacturerDetailsBlock);

            return cashedWidgets;
        }

        /// <summary>
        ///     Gets a view component for displaying plugin in public store
        /// </summary>
        /// <param name="widgetZone">Name of the widget zone</param>
        /// <returns>View component name</returns>
        public Type GetWidgetViewComponent(string widgetZone)
        {
            // A null or blank zone gets the public component, which also guards the Equals calls
            // below against a null receiver.
            if (string.IsNullOrWhiteSpace(widgetZone))
            {
                return typeof(StickerManagerViewComponent);
            }

            // This check runs before the admin checks. If TopMenuWidgetZone is set to one of the
            // admin zones, the top-menu component wins there. A blank or null setting never
            // matches a non-blank zone.
            if (widgetZone.Equals(_stickerManagerSettings.TopMenuWidgetZone,
                    System.StringComparison.InvariantCultureIgnoreCase))
            {
                return typeof(StickerManagerTopMenuViewComponent);
            }

            if (widgetZone.Equals(AdminWidgetZones.ProductDetailsBlock, System.StringComparison.InvariantCultureIgnoreCase)
                || widgetZone.Equals(AdminWidgetZones.CategoryDetailsBlock, System.StringComparison.InvariantCultureIgnoreCase)
                || widgetZone.Equals(AdminWidgetZones.ManufacturerDetailsBlock, System.StringComparison.InvariantCultureIgnoreCase)
                )
            {
                return typeof(StickerManagerAdminViewComponent);
            }

            // Any other zone, including every zone read from the XML file, gets the public sticker
            // component.
            return typeof(StickerManagerViewComponent);

        }

        /// <summary>
        /// Gets a value indicating whether to hide this plugin on the widget list page in the admin area
        /// </summary>
        public bool HideInWidgetList => false;

        /// <summary>
        ///     Manage sitemap
        /// </summary>
        /// <param name="rootNode">Root node</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        public async Task ManageSiteMapAsync(SiteMapNode rootNode)
        {
            // Users without the ManageSettings permission get no plugin menu nodes at all.
            if (!await EngineContext.Current.Resolve<IPermissionService>()
                    .AuthorizeAsync(StandardPermissionProvider.ManageSettings))
                return;

            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();

            // An existing child with the plugins-admin system name is reused. Otherwise a new
            // parent is created whose title and system name are the literal text "Information",
            // because nameof yields the member name.
            var companyNode = rootNode.ChildNodes.FirstOrDefault(x => x.SystemName == Names.AdminMenus.PluginsAdmin);
            if (companyNode == null)
            {
                companyNode = new SiteMapNode()
                {
                    Title = nameof(Names.Information),
                    ControllerName = "",
                    ActionName = "",
                    Visible = true,
                    RouteValues = new RouteValueDictionary() { { "area", null } },
                    SystemName = nameof(Names.Information),
                    IconClass = "fa fa-dot-circle-o",
                };

                rootNode.ChildNodes.Add(companyNode);
            }

            var pluginNode = new SiteMapNode()
            {
                Title = await localizationService.GetResourceAsync(StickerPluginConstant.Plugin_Menu_Title),
                ControllerName = "",
                ActionName = "",
                Visible = true,
                RouteValues = new RouteValueDictionary() { { "area", null } },
                SystemName = StickerPluginConstant.Plugin_Systen_Name,
                IconClass = "far fa-dot-circle",
            };

            // The plugin node is added before sorting so that it takes its alphabetical place
            // among its siblings.
            companyNode.ChildNodes.Add(pluginNode);

            // ChildNodes is replaced with a new sorted list. The order depends on localized
            // titles, so it can differ by language.
            companyNode.ChildNodes = companyNode
                .ChildNodes
                .OrderBy(p => p.Title).ToList();

            // Navigation uses Url, so the empty controller and action names are not used to build
            // the link.
            var stickerManagementSiteMapNode = new SiteMapNode()
            {
                Title = await localizationService.GetResourceAsync(StickerPluginConstant.Plugin_Menu_StickerManagement_Title),
                ControllerName = "",
                ActionName = "",
                Url = StickerPluginConstant.Plugin_Menu_URL_StickerManagement,
                Visible = true,
                RouteValues = new RouteValueDictionary() { { "area", null } },
                SystemName = StickerPluginConstant.Plugin_Menu_Systen_Name_StickerManagement,
                IconClass = "fa fa-dot-circle-o",
            };

            // The management and settings entries hang under the plugin node in the order added,
            // because only the parent level was sorted.
            pluginNode.ChildNodes.Add(stickerManagementSiteMapNode);

            var stickerSettingsSiteMapNode = new SiteMapNode()
            {
                Title = await localizationService.GetResourceAsync(StickerPluginConstant.Plugin_Menu_StickerSettings_Title),
                ControllerName = "",
                ActionName = "",
                Url = StickerPluginConstant.Plugin_Menu_URL_StickerSettings,
                Visible = true,
                RouteValues = new RouteValueDictionary() { { "area", null } },
                SystemName = StickerPluginConstant.Plugin_Menu_Systen_Name_StickerSettings,
                IconClass = "fa fa-dot-circle-o",
            };

            pluginNode.ChildNodes.Add(stickerSettingsSiteMapNode);
        }

        public override async Task InstallAsync()
        {
            #region public locales
            // Locale resources are installed before settings so that the menu titles can resolve
            // once the plugin is active.
            await InstallLocaleResources.InstallAsync();
            #endregion

            #region Settings
            var settingService = EngineContext.Current.Resolve<ISettingService>();
            // A fresh install writes Version 303, so UpdateAsync finds nothing below 303 and skips
            // the migration. PageSize 4 is one of the listed PageSizeOptions.
            await settingService.SaveSettingAsync(new StickerManagerSettings()
            {
                AllowCustomersToSelectPageSize = true,
                PageSizeOptions = "4, 24, 48",
                PageSize = 4,
                TopMenuWidgetZone = PublicWidgetZones.HeaderMenuBefore,
                SerialNumber = string.Empty,
                showDebugInfo = false,
                Version = 303
            });

            var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
            // The Contains check keeps a reinstall from adding a second entry, and the widget
            // settings are saved only when they change.
            if (!widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
            {
                widgetSettings.ActiveWidgetSystemNames.Add(PluginDescriptor.SystemName);
                await settingService.SaveSettingAsync(widgetSettings);
            }
            #endregion

            // The base install runs last, after resources and settings exist.
            await base.InstallAsync();
        }

        public override async Task UninstallAsync()
        {
            #region Locales
            // Resources are removed by the plugin name, the reverse of the install step above.
            await InstallLocaleResources.UnInstallAsync(StickerPluginConstant.Plugin_Name);
            #endregion

            #region Settings
            // settings
            var settingService = EngineContext.Current.Resolve<ISettingService>();
            // All stored settings of this type are deleted, so a later install starts again from
            // the defaults above.
            await settingService.DeleteSettingAsync<StickerManagerSettings>();

            var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
            // The widget settings are saved only when the entry was actually present.
            if (widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
            {
                widgetSettings.ActiveWidgetSystemNames.Remove(PluginDescriptor.SystemName);
                await settingService.SaveSettingAsync(widgetSettings);
            }
            #endregion

            await base.UninstallAsync();
        }

        public override async Task UpdateAsync(string currentVersion, string targetVersion)
        {
            #region To Version 3.0.3
            // Only a stored Version below 303 triggers any work. Record repair runs only for
            // exactly 300. Other older versions just get the Version raised and the locales
            // updated.
            if (_stickerManagerSettings.Version < 303)
            {
                if (_stickerManagerSettings.Version == 300)
                {
                    var stickerManagerService = EngineContext.Current.Resolve<IStickerManagerService>();

                    #region Sticker
                    var stickerRepository = EngineContext.Current.Resolve<IRepository<StickerRecord>>();
                    var stickerProductRepository = EngineContext.Current.Resolve<IRepository<StickerProduct>>();
                    var stickerCategoryRepository = EngineContext.Current.Resolve<IRepository<StickerCategory>>();
                    var stickerManufacturerRepository = EngineContext.Current.Resolve<IRepository<StickerManufacturer>>();
                    var stickerConditionRepository = EngineContext.Current.Resolve<IRepository<StickerCondition>>();

                    // Each flag that is set is checked against its link table. Flags are only ever
                    // cleared here, never set, so running this again changes nothing. For example,
                    // a sticker with HasProducts and HasCategories set but only category links
                    // ends with HasProducts false and HasCategories unchanged, and it is updated
                    // once.
                    foreach (var stickerRecord in stickerRepository.Table)
                    {
                        var update = false;

                        if (stickerRecord.HasProducts)
                        {
                            var hasStickerProducts = await stickerProductRepository
                                .Table
                                .AnyAsync(x => x.StickerId == stickerRecord.Id);
                            if (!hasStickerProducts)
                            {
                                stickerRecord.HasProducts = false;
                                update = true;
                            }
                        }

                        if (stickerRecord.HasCategories)
                        {
                            var hasStickerCategories = await stickerCategoryRepository
                                .Table
                                .AnyAsync(x => x.StickerId == stickerRecord.Id);
                            if (!hasStickerCategories)
                            {
                                stickerRecord.HasCategories = false;
                                update = true;
                            }
                        }

                        if (stickerRecord.HasManufacturers)
                        {
                            var hasStickerManufacturers = await stickerManufacturerRepository
                                .Table
                                .AnyAsync(x => x.StickerId == stickerRecord.Id);
                            if (!hasStickerManufacturers)
                            {
                                stickerRecord.HasManufacturers = false;
                                update = true;
                            }
                        }

                        if (stickerRecord.HasConditions)
                        {
                            var hasStickerConditions = await stickerConditionRepository
                                .Table
                                .AnyAsync(x => x.StickerId == stickerRecord.Id);
                            if (!hasStickerConditions)
                            {
                                stickerRecord.HasConditions = false;
                                update = true;
                            }
                        }

                        // Only records with at least one cleared flag are written back.
                        if (update)
                        {
                            await stickerManagerService.UpdateStickerRecordAsync(stickerRecord);
                        }
                    }
                    #endregion
                }

                #region Settings
                var settingService = EngineContext.Current.Resolve<ISettingService>();
                // Version is raised only after the record pass completes. If that pass throws, the
                // stored version stays at 300 and the next update runs it again.
                _stickerManagerSettings.Version = 303;
                await settingService.SaveSettingAsync(_stickerManagerSettings);
                #endregion

                #region Public Locales
                // Locale resources are refreshed inside the version check, so they are updated
                // only when an upgrade actually happens.
                await InstallLocaleResources.UpdateAsync();
                #endregion
            }
            #endregion
        }

        #endregion
    }
}
