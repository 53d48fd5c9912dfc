/*
 * Plugs the social widget into the nopCommerce plugin system. It supplies the admin configuration
 * URL, reports which widget zones to render in and maps all of them to one view component, and
 * sets up and tears down its settings, tables and widget activation. It also adds its admin menu
 * entries. Widget zones come from ISocialWidgetService, but only while
 * SocialWidgetSettings.Enabled is true. Install must keep its order: default settings, then tables
 * through SocialWidgetObjectContext, then widget activation, locale resources and two seeded
 * records, which need the tables to exist.
 */
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Services.Cms;
using Nop.Services.Configuration;
using Nop.Services.Plugins;
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVo.Plugin.Misc.SocialWidget.Services;
using Nop.Web.Framework.Menu;
using MelveVo.Plugin.Misc.SocialWidget.Data;
using MelveVo.Plugin.Misc.SocialWidget.Domain;
using MelveVo.Plugin.Misc.SocialWidget.Logger;
using Nop.Services.Common;
using Nop.Services.Localization;
using Microsoft.AspNetCore.Routing;

namespace MelveVo.Plugin.Misc.SocialWidget
{
    public class SocialWidgetPlugin : BasePlugin,
        IMiscPlugin, IWidgetPlugin, IAdminMenuPlugin
    {
        private readonly ISettingService _settingService;
        private readonly ISocialWidgetService _socialWidgetService;
        private readonly IWebHelper _webHelper;
        private readonly SocialWidgetSettings _socialWidgetSettings;

        public SocialWidgetPlugin(ISettingService settingService,
                                  ISocialWidgetService socialWidgetService,
                                  IWebHelper webHelper,
                                  SocialWidgetSettings socialWidgetSettings)
        {
            this._settingService = settingService;
            this._socialWidgetService = socialWidgetService;
            this._webHelper = webHelper;
            this._socialWidgetSettings = socialWidgetSettings;
        }

        #region Methods
        public override string GetConfigurationPageUrl()
        {
            // The store location is joined to the relative admin path with no separator, so it
            // must end with '/' for the URL to form.
            return _webHelper.GetStoreLocation()+"Admin/SocialWidgetSettings/Configure";
        }


        public System.Collections.Generic.IList<string> GetWidgetZones()
        {
            // When the plugin is disabled an empty list is returned, so no zone renders the widget
            // and the service is not queried at all.
            if (_socialWidgetSettings.Enabled == false)
            {
                return new System.Collections.Generic.List<string>();
            }
            return _socialWidgetService.GetAllWidgets();

        }

        /// <summary>
        /// The zone name is ignored and every zone renders the same SocialWidget view component, so
        /// any difference between zones has to come from that component.
        /// </summary>
        public string GetWidgetViewComponentName(string widgetZone)
        {
            return "SocialWidget";
        }

        public bool HideInWidgetList
        {
            get { return false; }
        }

        /// <summary>
        /// Install the plugin 
        /// </summary>
        public override void Install()
        {
            // These defaults keep the widget disabled until an administrator turns it on. Version
            // starts at 201, the value UpdateStartUpTask upgrades to, so a fresh install never
            // goes through that upgrade.
            var settings = new SocialWidgetSettings()
            {
                Enabled = false,
                EnableOpenGraphMetaTags = true,
                OpenGraphMetaTagsPictureId = 0,
                
                Facebook_Enable = true,
                Facebook_appId = "",
                Facebook_admins = "",
                Facebook_Name = "",

                Vk_Enable = false,
                Vk_appId = "",

                Twitter_Enable = true,
                Twitter_Id = "",

                SerialNumber = "",
                showDebugInfo = false,
                Version = 201
            };
            _settingService.SaveSetting(settings);

            {
                // The tables are created here, before the seed records below are inserted through
                // the service.
                var _objectContext = EngineContext.Current.Resolve<SocialWidgetObjectContext>();
                _objectContext.Install();
            }

            //widget
            var settingWidgets = EngineContext.Current.Resolve<Nop.Core.Domain.Cms.WidgetSettings>();
            // Activating the widget by system name lets the platform ask this plugin for widget
            // zones; Uninstall removes the same entry.
            settingWidgets.ActiveWidgetSystemNames.Add(PluginDescriptor.SystemName);
            _settingService.SaveSetting(settingWidgets);

            //locales
            var localeInstaller = new InstallLocaleResources("en-US", false);
            localeInstaller.Install();

            //Table
            {
                var serv = EngineContext.Current.Resolve<ISocialWidgetService>();
                // Two published records are seeded, one for Facebook and one for Twitter meta
                // tags, each with SocialSetting built from a button and a pattern joined by '/'.
                serv.InsertSocialWidgetRec(new SocialWidgetRec()
                {
                    Published = true,
                    Widget = "SocialMetatags",
                    WidgetFile = "Widget.cshtml",
                    SocialSetting = SocialWidgetsButtons.Facebook + "/" + SocialWidgetPatterns.PageSocialTrem,
                    AdminComment = "Facebook social meta tags"
                });

                serv.InsertSocialWidgetRec(new SocialWidgetRec()
                {
                    Published = true,
                    Widget = "SocialMetatags",
                    WidgetFile = "Widget.cshtml",
                    SocialSetting = SocialWidgetsButtons.Twitter + "/" + SocialWidgetPatterns.PageSocialTrem,
                    AdminComment = "Twitter social meta tags"
                });
            }

            //base
            base.Install();
        }


        /// <summary>
        /// Uninstall the plugin
        /// </summary>
        public override void Uninstall()
        {
            var settingWidgets = EngineContext.Current.Resolve<Nop.Core.Domain.Cms.WidgetSettings>();
            settingWidgets.ActiveWidgetSystemNames.Remove(PluginDescriptor.SystemName);
            _settingService.SaveSetting(settingWidgets);

            // Settings are deleted after the widget is deactivated, and the object context's
            // Uninstall runs last before the base call.
            _settingService.DeleteSetting<SocialWidgetSettings>();

            EngineContext.Current.Resolve<SocialWidgetObjectContext>().Uninstall();

            base.Uninstall();
        }
        #endregion Methods
        
        public void ManageSiteMap(SiteMapNode rootNode)
        {
            // This service is resolved from the container here because the constructor does not
            // take it.
            ILocalizationService _localizationService = EngineContext.Current.Resolve<ILocalizationService>();

            // Find-or-create lets this plugin share one top-level group with any other entry using
            // the same SystemName; only the first match is used.
            var menu = rootNode.ChildNodes.FirstOrDefault(x => x.SystemName == "MelveVo"); if (menu == null)
            {
                menu = new SiteMapNode()
                {
                    Title = "MelveVo",
                    ControllerName = "",
                    ActionName = "",
                    Visible = true,
                    RouteValues = new RouteValueDictionary() { { "area", null } },
                    SystemName = "MelveVo",
                    IconClass = "far fa-dot-circle"
                };
                rootNode.ChildNodes.Add(menu);
            }

            // Controller and action are empty, so navigation relies on the relative Url instead.
            var newItem = new SiteMapNode()
            {
                Title = _localizationService.GetResource("Nav.SocialWidgetConfig"),
                ControllerName = "",
                ActionName = "",
                Url = "Admin/SocialWidgetAdmin/List",
                Visible = true,
                RouteValues = new RouteValueDictionary() { { "area", null } },
                SystemName = "SocialWidgetConfig",
                IconClass = "far fa-circle"
            };
            menu.ChildNodes.Add(newItem);
            // Sorting by localized Title reorders every child of the shared group, including
            // entries added by others, so the item's position depends on the display language.
            menu.ChildNodes = menu.ChildNodes.OrderBy(p => p.Title).ToList();

            {
                var mItems = new SiteMapNode()
                {
                    Title = _localizationService.GetResource("Nav.OpenGraphMetaTags"),
                    ControllerName = "",
                    ActionName = "",
                    Url = "Admin/SocialWidgetSettings/Configure",
                    Visible = true,
                    RouteValues = new RouteValueDictionary() { { "area", null } },
                    SystemName = "SocialWidgetOpenGraphMT",
                    IconClass = "far fa-circle"
                };
                // Sub-items go under the new item after the sort, so they keep insertion order:
                // the settings page first, then the instructions.
                newItem.ChildNodes.Add(mItems);
            }


            {
                var infoItem = new SiteMapNode()
                {
                    Title = _localizationService.GetResource("Nav.Instructions"),
                    ControllerName = "",
                    ActionName = "",
                    Url = "https://brimerel.net/admin-instruction/social-widget-v2",
                    Visible = true,
                    RouteValues = new RouteValueDictionary() { { "area", null } },
                    SystemName = "SocialWidgetInstructions",
                    IconClass = "far fa-circle"
                };
                newItem.ChildNodes.Add(infoItem);
            }
        }
    }
}
