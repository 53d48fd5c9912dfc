/*
 * Plugs the share-your-order feature into nopCommerce as both a misc plugin and a widget plugin.
 * The injected ShareYourOrderSettings controls which widget zones are reported, and every zone is
 * served by one view component. InstallAsync writes the locale resources, saves a default settings
 * record and adds the plugin to the active widget list. UninstallAsync reverses each of those
 * steps. Both methods resolve their services through EngineContext and call the base
 * implementation last.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.ShareYourOrder.Logger;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Common;
using Nop.Core.Infrastructure;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Web.Framework.Menu;

namespace MelveVo.Plugin.Misc.ShareYourOrder
{
    /// <summary>
    /// Represents the main plugin class that contains logic such as core plugin interface implementation, plugin initialization, installation and uninstallation
    /// </summary>
    public partial class ShareYourOrderPlugin : BasePlugin, IMiscPlugin, IWidgetPlugin
    {
        #region Fields

        /// <summary>
        /// Forwards to PluginLog so that UninstallAsync can remove the locale resources stored
        /// under this prefix.
        /// </summary>
        public static string ResourceUri => PluginLog.ResourceUri;

        private readonly IWebHelper _webHelper;
        private readonly ShareYourOrderSettings _shareOrderSettings;

        #endregion Fields
        #region Ctor

        public ShareYourOrderPlugin(IWebHelper webHelper, ShareYourOrderSettings shareOrderSettings)
        {
            _webHelper = webHelper;
            _shareOrderSettings = shareOrderSettings;
        }

        #endregion Ctor
        /// <summary>
        /// Gets a widget zones where the widget should be rendered
        /// </summary>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the widget zones
        /// </returns>
        public Task<IList<string>> GetWidgetZonesAsync()
        {
            // Stays empty while the plugin is disabled, so no zone is reported and the widget
            // renders nowhere.
            var zones = new List<string>();
            if (_shareOrderSettings.Enabled)
            {
                if (!string.IsNullOrWhiteSpace(_shareOrderSettings.WidgetZone))
                {
                    // If PluginLog.Separators holds ';', a setting of "a;;b" gives "a" and "b",
                    // because RemoveEmptyEntries drops the empty piece; pieces are not trimmed.
                    var znw = _shareOrderSettings.WidgetZone.Split(PluginLog.Separators, System.StringSplitOptions.RemoveEmptyEntries);
                    foreach (var z in znw)
                        zones.Add(z);
                }
                // The checkout-completed zone is added independently of WidgetZone; if it also
                // appears there, the Distinct call below leaves one copy.
                if (_shareOrderSettings.ShowOnComplitedPage)
                    zones.Add(PluginLog.CheckoutCompletedBeforeAndAfter);
            }
            return Task.FromResult<IList<string>>(zones.Distinct().ToList());
        }

        /// <summary>
        /// Gets a name of a view component for displaying widget
        /// </summary>
        /// <param name="widgetZone">Name of the widget zone</param>
        /// <returns>View component name</returns>
        public string GetWidgetViewComponentName(string widgetZone)
        {
            // The zone argument is ignored, so every zone uses the same view component.
            return PluginLog.ShareOrderGetWidgetViewComponentName;
        }
        /// <summary>
        /// False keeps the plugin listed in the admin widget list.
        /// </summary>
        public bool HideInWidgetList => false;

        /// <summary>
        /// Install the plugin
        /// </summary>
        public override async Task InstallAsync()
        {
            #region Local Ressource
            await InstallLocaleResources.InstallAsync();
            #endregion Local Ressource

            var _settingService = EngineContext.Current.Resolve<ISettingService>();

            #region Setting  
            // The plugin starts disabled, with a 5 percent bonus and a coupon expiry of 14;
            // properties not set here, such as MinOrderTotalAmount, keep their type defaults.
            var setting = new ShareYourOrderSettings
            {
                Enabled = false,
                FaceBookAppId = "",
                EnabledFaceBook = true,
                BonusType = BonusTypeAdjustment.Percent,
                RewardPointsValue = 0,
                DiscountPercentage = 5,
                DiscountAmount = 0,
                CouponExpiryTime = 14,
                CouponPrefix = "",
                CouponSufix = "",
                ShowProductPrice = true,
                PictureType = PictureTypeAdjustment.Product,
                ImageUrl = "",
                SerialNumber = "",
                showDebugInfo = false,
                WidgetZone = PluginLog.ShareOrderTransitionPageWidgetZone,
                ShowOnComplitedPage = true,
                Title = PluginLog.MesssageDefaultTitle,
                SolicitationMessage = PluginLog.MesssageDefaultBefor
            };
            await _settingService.SaveSettingAsync(setting);
            #endregion Setting

            #region Widget (default)
            var _widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
            // The Contains check prevents a duplicate entry when the plugin is already active, and
            // the widget settings are saved only when the list changed.
            if (!_widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
            {
                _widgetSettings.ActiveWidgetSystemNames.Add(PluginDescriptor.SystemName);
                await _settingService.SaveSettingAsync(_widgetSettings);
            }
            #endregion Widget (default)

            await base.InstallAsync();
        }

        /// <summary>
        /// Uninstall the plugin
        /// </summary>
        public override async Task UninstallAsync()
        {
            #region Local Ressource
            // Removes the locale resources stored under ResourceUri, which pairs with the install
            // step above.
            await InstallLocaleResources.UnInstallAsync(ShareYourOrderPlugin.ResourceUri);
            #endregion Local Ressource

            #region Setting
            //settings
            var _settingService = EngineContext.Current.Resolve<ISettingService>();
            // Deletes every stored ShareYourOrderSettings value, so a later reinstall starts again
            // from the defaults in InstallAsync.
            await _settingService.DeleteSettingAsync<ShareYourOrderSettings>();
            #endregion Setting

            #region Widget 
            //widget
            var _widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
            if (_widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
            {
                // Saving happens only when an entry was actually removed.
                _widgetSettings.ActiveWidgetSystemNames.Remove(PluginDescriptor.SystemName);
                await _settingService.SaveSettingAsync(_widgetSettings);
            }
            #endregion Widget  

            await base.UninstallAsync();
        }
        /// <summary>
        /// Gets a configuration page URL
        /// </summary>
        public override string GetConfigurationPageUrl()
        {
            // The admin path is appended directly to the store location, with no separator added
            // in between.
            return $"{_webHelper.GetStoreLocation()}{PluginLog.AdminUrl}";
        }
    }
}
