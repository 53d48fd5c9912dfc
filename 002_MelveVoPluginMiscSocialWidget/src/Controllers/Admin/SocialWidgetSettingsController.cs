/*
 * Serves the nopCommerce admin page that configures this social widget plugin. The GET action
 * reads SocialWidgetSettings for the active store scope into a view model. The POST action writes
 * the submitted values back and then rebuilds the page through the GET action, so the admin sees
 * what was stored. The serial number and debug flag are stored for store 0 on every save, while
 * the other nineteen fields can be overridden per store. An injected TestDataPlugin supplies the
 * registration state shown on the page, is refreshed after each save and drives the warning
 * notifications; two further actions clear or download the log file kept by AllaVex.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using MelveVo.Plugin.Misc.SocialWidget.Logger;
using MelveVo.Plugin.Misc.SocialWidget.Models.Admin;
using System;
using System.IO;

namespace MelveVo.Plugin.Misc.SocialWidget.Controllers.Admin
{
    /// <summary>
    /// Restricted to the admin area; each action also checks the ManageSettings permission itself
    /// and returns the access-denied view before touching settings or the log file.
    /// </summary>
    [AuthorizeAdmin]
    [Area(AreaNames.Admin)]
    public class SocialWidgetSettingsController : BasePluginController
    {
        /// <summary>
        /// Services injected by the framework; _storeContext supplies the store scope that both
        /// Configure actions branch on.
        /// </summary>
        private readonly ISettingService _settingService;
        private readonly IPermissionService _permissionService;
        private readonly IStoreService _storeService;
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly IWorkContext _workContext;
        private readonly IStoreContext _storeContext;

        /// <summary>
        /// Read on every GET for IsExpired, IsRegisted and StoreUrl, and refreshed through
        /// RefreshRegister after every successful POST.
        /// </summary>
        private readonly TestDataPlugin _testDataPlugin;
        private readonly AllaVex _allaVex;
        /// <summary>
        /// Starts from a stored boolean read in the constructor and is reassigned from
        /// showDebugInfo after each save, for the rest of this controller instance.
        /// </summary>
        private bool _debug_log;

        public SocialWidgetSettingsController(ISettingService settingService,
            IPermissionService permissionService,
            IStoreService storeService,
            ILocalizationService localizationService,
            INotificationService notificationService,
            IWorkContext workContext,
            IStoreContext storeContext,
            TestDataPlugin vsn)
        {
            _settingService = settingService;
            _permissionService = permissionService;
            _storeService = storeService;
            _localizationService = localizationService;
            _notificationService = notificationService;
            _workContext = workContext;
            _storeContext = storeContext;
            // The registration object arrives as the vsn parameter and is kept as _testDataPlugin.
            _testDataPlugin = vsn;
            // GetSettingByKey returns the default false when nothing is stored under the key, so
            // the flag stays off until a value exists. The key goes through _, which hands it back
            // unchanged.
            _debug_log = settingService.GetSettingByKey<bool>(_(""), false);
            // AllaVex receives the flag's value as read on the line above; a bool is passed by
            // value.
            _allaVex = new AllaVex(_debug_log);
        }

        void daLog(string message)
        {
            if (_debug_log)
            {
                _allaVex.LogMessage(message);
            }
        }

        /// <summary>
        /// encode defaults to true, so the notification service HTML-encodes the message; passing
        /// false keeps any markup in it.
        /// </summary>
        private void _error(string message, bool encode = true)
        {
            _notificationService.ErrorNotification(message, encode);
        }
        private void _success(string message, bool encode = true)
        {
            _notificationService.SuccessNotification(message, encode);
        }
        /// <summary>
        /// Returns its argument unchanged. Every literal in this controller passes through it: the
        /// setting key, resource keys, view path parts, redirect targets and the content type.
        /// </summary>
        private string _(string value)
        {
            return value;
        }
        /// <summary>
        /// Builds a view path by placing viewname between a prefix and a suffix, each passed
        /// through _.
        /// </summary>
        private string _view(string viewname)
        {
            return _("") + viewname + _("");
        }
        /// <summary>
        /// Adds at most one error notification. Expiry is checked first, and registration only when
        /// not expired, so a state that is both expired and unregistered shows only the expiry
        /// message. It never stops the view from rendering; the GET action calls it just before
        /// returning the view, so the message appears on that page.
        /// </summary>
        private void _ensure()
        {
            if (_testDataPlugin.IsExpired)
            {
                this._error(_localizationService.GetResource(_("")));
            }
            else if (!_testDataPlugin.IsRegisted)
            {
                this._error(_localizationService.GetResource(_("")));
            }
        }

        /// <summary>
        /// Order: permission check, locale update, scope lookup, settings load, model build,
        /// override flags, _ensure, view. The POST action also ends by calling this method, so
        /// everything here runs again after each save.
        /// </summary>
        public IActionResult Configure()
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();
            // Runs on every request to this page, after the permission check and before any
            // settings are loaded.
            new InstallLocaleResources(_(""), false).Update();
            // This is the store the admin picked in the scope selector; 0 means all stores, and
            // any value above 0 is a store id.
            var storeScope = _storeContext.ActiveStoreScopeConfiguration;

            if (storeScope > 0)
            {
                // With a store id above 0, LoadSetting returns that store's values and falls back
                // to the all-store value for keys without a store-specific entry.
                var SocialWidgetSettings = _settingService.LoadSetting<SocialWidgetSettings>(storeScope);
                // Most fields come from settings, but IsRegisted and StoreUrl come from
                // _testDataPlugin; the POST action never saves those two back.
                var model = new SocialWidgetSettingsModel
                {
                    ActiveStoreScopeConfiguration = storeScope,
                    SerialNumber = SocialWidgetSettings.SerialNumber,
                    showDebugInfo = SocialWidgetSettings.showDebugInfo,
                    IsRegisted = _testDataPlugin.IsRegisted,
                    StoreUrl = _testDataPlugin.StoreUrl,
                    Enabled = SocialWidgetSettings.Enabled,
                    EnableOpenGraphMetaTags = SocialWidgetSettings.EnableOpenGraphMetaTags,
                    OpenGraphMetaTagsPictureId = SocialWidgetSettings.OpenGraphMetaTagsPictureId,
                    Facebook_Enable = SocialWidgetSettings.Facebook_Enable,
                    Facebook_appId = SocialWidgetSettings.Facebook_appId,
                    Facebook_admins = SocialWidgetSettings.Facebook_admins,
                    Facebook_Name = SocialWidgetSettings.Facebook_Name,
                    Vk_Enable = SocialWidgetSettings.Vk_Enable,
                    Vk_appId = SocialWidgetSettings.Vk_appId,
                    Twitter_Enable = SocialWidgetSettings.Twitter_Enable,
                    Twitter_Id = SocialWidgetSettings.Twitter_Id,
                    LinkedIn_Enable = SocialWidgetSettings.LinkedIn_Enable,
                    Pinterest_Enable = SocialWidgetSettings.Pinterest_Enable,
                    Pinterest_Name = SocialWidgetSettings.Pinterest_Name,
                    Pinterest_User_URL = SocialWidgetSettings.Pinterest_User_URL,
                    Pinterest_Pin_URL = SocialWidgetSettings.Pinterest_Pin_URL,
                    Pinterest_Board_URL = SocialWidgetSettings.Pinterest_Board_URL,
                    Instagram_Enable = SocialWidgetSettings.Instagram_Enable,
                    Instagram_Name = SocialWidgetSettings.Instagram_Name
                };

                if (storeScope > 0)
                {
                    // Each flag is true only when a value is stored under that key for this store
                    // id specifically. The POST action reads the same flags back to decide, field
                    // by field, whether a store-specific value is kept. SerialNumber and
                    // showDebugInfo have no flag because they are always saved for store 0.
                    model.Enabled_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.Enabled, storeScope);
                    model.EnableOpenGraphMetaTags_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.EnableOpenGraphMetaTags, storeScope);
                    model.OpenGraphMetaTagsPictureId_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.OpenGraphMetaTagsPictureId, storeScope);
                    model.Facebook_Enable_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.Facebook_Enable, storeScope);
                    model.Facebook_appId_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.Facebook_appId, storeScope);
                    model.Facebook_admins_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.Facebook_admins, storeScope);
                    model.Facebook_Name_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.Facebook_Name, storeScope);
                    model.Vk_Enable_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.Vk_Enable, storeScope);
                    model.Vk_appId_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.Vk_appId, storeScope);
                    model.Twitter_Enable_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.Twitter_Enable, storeScope);
                    model.Twitter_Id_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.Twitter_Id, storeScope);
                    model.LinkedIn_Enable_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.LinkedIn_Enable, storeScope);
                    model.Pinterest_Enable_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.Pinterest_Enable, storeScope);
                    model.Pinterest_Name_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.Pinterest_Name, storeScope);
                    model.Pinterest_User_URL_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.Pinterest_User_URL, storeScope);
                    model.Pinterest_Pin_URL_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.Pinterest_Pin_URL, storeScope);
                    model.Pinterest_Board_URL_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.Pinterest_Board_URL, storeScope);
                    model.Instagram_Enable_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.Instagram_Enable, storeScope);
                    model.Instagram_Name_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.Instagram_Name, storeScope);
                }

                // Runs last so that its notification goes out with the view being returned.
                _ensure();
                // The view path is assembled by _view.
                return View(_view(_("")), model);
            }
            else
            {
                // Here storeScope is 0, so LoadSetting returns the all-store values.
                var SocialWidgetSettings = _settingService.LoadSetting<SocialWidgetSettings>(storeScope);
                // This mapping matches the store branch field for field; a new setting has to be
                // added to both, and to both POST branches.
                var model = new SocialWidgetSettingsModel
                {
                    ActiveStoreScopeConfiguration = storeScope,
                    SerialNumber = SocialWidgetSettings.SerialNumber,
                    showDebugInfo = SocialWidgetSettings.showDebugInfo,
                    IsRegisted = _testDataPlugin.IsRegisted,
                    StoreUrl = _testDataPlugin.StoreUrl,
                    Enabled = SocialWidgetSettings.Enabled,
                    EnableOpenGraphMetaTags = SocialWidgetSettings.EnableOpenGraphMetaTags,
                    OpenGraphMetaTagsPictureId = SocialWidgetSettings.OpenGraphMetaTagsPictureId,
                    Facebook_Enable = SocialWidgetSettings.Facebook_Enable,
                    Facebook_appId = SocialWidgetSettings.Facebook_appId,
                    Facebook_admins = SocialWidgetSettings.Facebook_admins,
                    Facebook_Name = SocialWidgetSettings.Facebook_Name,
                    Vk_Enable = SocialWidgetSettings.Vk_Enable,
                    Vk_appId = SocialWidgetSettings.Vk_appId,
                    Twitter_Enable = SocialWidgetSettings.Twitter_Enable,
                    Twitter_Id = SocialWidgetSettings.Twitter_Id,
                    LinkedIn_Enable = SocialWidgetSettings.LinkedIn_Enable,
                    Pinterest_Enable = SocialWidgetSettings.Pinterest_Enable,
                    Pinterest_Name = SocialWidgetSettings.Pinterest_Name,
                    Pinterest_User_URL = SocialWidgetSettings.Pinterest_User_URL,
                    Pinterest_Pin_URL = SocialWidgetSettings.Pinterest_Pin_URL,
                    Pinterest_Board_URL = SocialWidgetSettings.Pinterest_Board_URL,
                    Instagram_Enable = SocialWidgetSettings.Instagram_Enable,
                    Instagram_Name = SocialWidgetSettings.Instagram_Name
                };
                if (storeScope > 0)
                {
                    model.Enabled_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.Enabled, storeScope);
                    model.EnableOpenGraphMetaTags_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.EnableOpenGraphMetaTags, storeScope);
                    model.OpenGraphMetaTagsPictureId_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.OpenGraphMetaTagsPictureId, storeScope);
                    model.Facebook_Enable_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.Facebook_Enable, storeScope);
                    model.Facebook_appId_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.Facebook_appId, storeScope);
                    model.Facebook_admins_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.Facebook_admins, storeScope);
                    model.Facebook_Name_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.Facebook_Name, storeScope);
                    model.Vk_Enable_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.Vk_Enable, storeScope);
                    model.Vk_appId_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.Vk_appId, storeScope);
                    model.Twitter_Enable_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.Twitter_Enable, storeScope);
                    model.Twitter_Id_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.Twitter_Id, storeScope);
                    model.LinkedIn_Enable_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.LinkedIn_Enable, storeScope);
                    model.Pinterest_Enable_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.Pinterest_Enable, storeScope);
                    model.Pinterest_Name_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.Pinterest_Name, storeScope);
                    model.Pinterest_User_URL_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.Pinterest_User_URL, storeScope);
                    model.Pinterest_Pin_URL_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.Pinterest_Pin_URL, storeScope);
                    model.Pinterest_Board_URL_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.Pinterest_Board_URL, storeScope);
                    model.Instagram_Enable_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.Instagram_Enable, storeScope);
                    model.Instagram_Name_OverrideForStore = _settingService.SettingExists(SocialWidgetSettings, x => x.Instagram_Name, storeScope);
                }

                // As in the store branch, the registration warning goes out with this view.
                _ensure();
                return View(_view(_("")), model);
            }
        }

        /// <summary>
        /// Receives the bound form. It writes the settings for the active scope, clears the
        /// settings cache, refreshes registration and re-renders the page.
        /// </summary>
        [HttpPost]
        public IActionResult Configure(SocialWidgetSettingsModel model)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            // On invalid input the GET action rebuilds the page from stored settings, so the
            // posted values are discarded rather than shown back.
            if (!ModelState.IsValid)
                return Configure();

            //load settings for a chosen store scope
            var storeScope = _storeContext.ActiveStoreScopeConfiguration;

            if (storeScope > 0)
            {
                //load settings for a chosen store scope
                var SocialWidgetSettings = _settingService.LoadSetting<SocialWidgetSettings>(storeScope);
                // Text fields are normalised: null or empty becomes "", and anything else is
                // trimmed. For example "  ABC-123 " is stored as "ABC-123", and "   " becomes ""
                // after Trim. Booleans and the picture id are copied as they are.
                SocialWidgetSettings.SerialNumber = string.IsNullOrEmpty(model.SerialNumber) ? "" : model.SerialNumber.Trim();
                SocialWidgetSettings.showDebugInfo = model.showDebugInfo;
                SocialWidgetSettings.Enabled = model.Enabled;
                SocialWidgetSettings.EnableOpenGraphMetaTags = model.EnableOpenGraphMetaTags;
                SocialWidgetSettings.OpenGraphMetaTagsPictureId = model.OpenGraphMetaTagsPictureId;
                SocialWidgetSettings.Facebook_Enable = model.Facebook_Enable;
                SocialWidgetSettings.Facebook_appId = string.IsNullOrEmpty(model.Facebook_appId) ? "" : model.Facebook_appId.Trim();
                SocialWidgetSettings.Facebook_admins = string.IsNullOrEmpty(model.Facebook_admins) ? "" : model.Facebook_admins.Trim();
                SocialWidgetSettings.Facebook_Name = string.IsNullOrEmpty(model.Facebook_Name) ? "" : model.Facebook_Name.Trim();
                SocialWidgetSettings.Vk_Enable = model.Vk_Enable;
                SocialWidgetSettings.Vk_appId = string.IsNullOrEmpty(model.Vk_appId) ? "" : model.Vk_appId.Trim();
                SocialWidgetSettings.Twitter_Enable = model.Twitter_Enable;
                SocialWidgetSettings.Twitter_Id = string.IsNullOrEmpty(model.Twitter_Id) ? "" : model.Twitter_Id.Trim();
                SocialWidgetSettings.LinkedIn_Enable = model.LinkedIn_Enable;
                SocialWidgetSettings.Pinterest_Enable = model.Pinterest_Enable;
                SocialWidgetSettings.Pinterest_Name = string.IsNullOrEmpty(model.Pinterest_Name) ? "" : model.Pinterest_Name.Trim();
                SocialWidgetSettings.Pinterest_User_URL = string.IsNullOrEmpty(model.Pinterest_User_URL) ? "" : model.Pinterest_User_URL.Trim();
                SocialWidgetSettings.Pinterest_Pin_URL = string.IsNullOrEmpty(model.Pinterest_Pin_URL) ? "" : model.Pinterest_Pin_URL.Trim();
                SocialWidgetSettings.Pinterest_Board_URL = string.IsNullOrEmpty(model.Pinterest_Board_URL) ? "" : model.Pinterest_Board_URL.Trim();
                SocialWidgetSettings.Instagram_Enable = model.Instagram_Enable;
                SocialWidgetSettings.Instagram_Name = string.IsNullOrEmpty(model.Instagram_Name) ? "" : model.Instagram_Name.Trim();

                // These two always go to store 0, so one value applies to every store whatever
                // scope is selected. The final false skips clearing the cache on each call; a
                // single clear follows below.
                _settingService.SaveSetting(SocialWidgetSettings, x => x.showDebugInfo, 0, false);
                _settingService.SaveSetting(SocialWidgetSettings, x => x.SerialNumber, 0, false);
                // With the override ticked, the value is stored for storeScope. With it unticked
                // at a store scope, the store-specific entry is removed and the store falls back
                // to the all-store value. For example, at scope 2 with Enabled_OverrideForStore
                // false, store 2's Enabled entry is deleted and store 2 then reads the all-store
                // Enabled.
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.Enabled, model.Enabled_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.Facebook_Enable, model.Facebook_Enable_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.Facebook_appId, model.Facebook_appId_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.Facebook_admins, model.Facebook_admins_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.Facebook_Name, model.Facebook_Name_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.EnableOpenGraphMetaTags, model.EnableOpenGraphMetaTags_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.OpenGraphMetaTagsPictureId, model.OpenGraphMetaTagsPictureId_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.Vk_Enable, model.Vk_Enable_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.Vk_appId, model.Vk_appId_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.Twitter_Enable, model.Twitter_Enable_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.Twitter_Id, model.Twitter_Id_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.LinkedIn_Enable, model.LinkedIn_Enable_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.Pinterest_Enable, model.Pinterest_Enable_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.Pinterest_Name, model.Pinterest_Name_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.Pinterest_User_URL, model.Pinterest_User_URL_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.Pinterest_Pin_URL, model.Pinterest_Pin_URL_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.Pinterest_Board_URL, model.Pinterest_Board_URL_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.Instagram_Enable, model.Instagram_Enable_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.Instagram_Name, model.Instagram_Name_OverrideForStore, storeScope, false);

                // One cache clear after all the writes replaces the per-call clearing switched off
                // above. It has to come before Configure() reloads, so the page shows the values
                // just written.
                _settingService.ClearCache();
                // Later calls in this request follow the saved debug flag.
                _debug_log = SocialWidgetSettings.showDebugInfo;
            }
            else
            {
                // With storeScope 0, SaveSettingOverridablePerStore stores every field as the
                // all-store value, whatever the override flags say.
                var SocialWidgetSettings = _settingService.LoadSetting<SocialWidgetSettings>(storeScope);
                // Uses the same normalisation as the store branch: null or empty becomes "", and
                // other text is trimmed.
                SocialWidgetSettings.SerialNumber = string.IsNullOrEmpty(model.SerialNumber) ? "" : model.SerialNumber.Trim();
                SocialWidgetSettings.showDebugInfo = model.showDebugInfo;
                SocialWidgetSettings.Enabled = model.Enabled;
                SocialWidgetSettings.EnableOpenGraphMetaTags = model.EnableOpenGraphMetaTags;
                SocialWidgetSettings.OpenGraphMetaTagsPictureId = model.OpenGraphMetaTagsPictureId;
                SocialWidgetSettings.Facebook_Enable = model.Facebook_Enable;
                SocialWidgetSettings.Facebook_appId = string.IsNullOrEmpty(model.Facebook_appId) ? "" : model.Facebook_appId.Trim();
                SocialWidgetSettings.Facebook_admins = string.IsNullOrEmpty(model.Facebook_admins) ? "" : model.Facebook_admins.Trim();
                SocialWidgetSettings.Facebook_Name = string.IsNullOrEmpty(model.Facebook_Name) ? "" : model.Facebook_Name.Trim();
                SocialWidgetSettings.Vk_Enable = model.Vk_Enable;
                SocialWidgetSettings.Vk_appId = string.IsNullOrEmpty(model.Vk_appId) ? "" : model.Vk_appId.Trim();
                SocialWidgetSettings.Twitter_Enable = model.Twitter_Enable;
                SocialWidgetSettings.Twitter_Id = string.IsNullOrEmpty(model.Twitter_Id) ? "" : model.Twitter_Id.Trim();
                SocialWidgetSettings.LinkedIn_Enable = model.LinkedIn_Enable;
                SocialWidgetSettings.Pinterest_Enable = model.Pinterest_Enable;
                SocialWidgetSettings.Pinterest_Name = string.IsNullOrEmpty(model.Pinterest_Name) ? "" : model.Pinterest_Name.Trim();
                SocialWidgetSettings.Pinterest_User_URL = string.IsNullOrEmpty(model.Pinterest_User_URL) ? "" : model.Pinterest_User_URL.Trim();
                SocialWidgetSettings.Pinterest_Pin_URL = string.IsNullOrEmpty(model.Pinterest_Pin_URL) ? "" : model.Pinterest_Pin_URL.Trim();
                SocialWidgetSettings.Pinterest_Board_URL = string.IsNullOrEmpty(model.Pinterest_Board_URL) ? "" : model.Pinterest_Board_URL.Trim();
                SocialWidgetSettings.Instagram_Enable = model.Instagram_Enable;
                SocialWidgetSettings.Instagram_Name = string.IsNullOrEmpty(model.Instagram_Name) ? "" : model.Instagram_Name.Trim();

                // As in the store branch, these two go to store 0 and cache clearing is deferred.
                _settingService.SaveSetting(SocialWidgetSettings, x => x.showDebugInfo, 0, false);
                _settingService.SaveSetting(SocialWidgetSettings, x => x.SerialNumber, 0, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.Enabled, model.Enabled_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.Facebook_Enable, model.Facebook_Enable_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.Facebook_appId, model.Facebook_appId_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.Facebook_admins, model.Facebook_admins_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.Facebook_Name, model.Facebook_Name_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.EnableOpenGraphMetaTags, model.EnableOpenGraphMetaTags_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.OpenGraphMetaTagsPictureId, model.OpenGraphMetaTagsPictureId_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.Vk_Enable, model.Vk_Enable_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.Vk_appId, model.Vk_appId_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.Twitter_Enable, model.Twitter_Enable_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.Twitter_Id, model.Twitter_Id_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.LinkedIn_Enable, model.LinkedIn_Enable_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.Pinterest_Enable, model.Pinterest_Enable_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.Pinterest_Name, model.Pinterest_Name_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.Pinterest_User_URL, model.Pinterest_User_URL_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.Pinterest_Pin_URL, model.Pinterest_Pin_URL_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.Pinterest_Board_URL, model.Pinterest_Board_URL_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.Instagram_Enable, model.Instagram_Enable_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(SocialWidgetSettings, x => x.Instagram_Name, model.Instagram_Name_OverrideForStore, storeScope, false);

                // The cache is cleared before the reload, for the same reason as in the store
                // branch.
                _settingService.ClearCache();
                _debug_log = SocialWidgetSettings.showDebugInfo;
            }

            // Called after the settings are written and the cache cleared, and before the page is
            // rebuilt, so the registration state that Configure() and _ensure read is taken after
            // the refresh.
            _testDataPlugin.RefreshRegister();
            // Returns the GET action's result directly instead of redirecting. The response to the
            // POST is the re-rendered page, with the permission check, reload and _ensure all run
            // again.
            return Configure();
        }

        /// <summary>
        /// After the permission check it hands the clearing to AllaVex and redirects; the action,
        /// controller and area names pass through _.
        /// </summary>
        public IActionResult ClearLogFile()
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            _allaVex.ClearLogFile();

            return RedirectToAction(_(""),_(""), new { area = _("") });
        }
        /// <summary>
        /// Streams the log file as a download when it exists, otherwise redirects. The path comes
        /// from AllaVex.GetLogFilePath on each call.
        /// </summary>
        public IActionResult GetLogFile()
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            string filePath = _allaVex.GetLogFilePath();

            // A missing file is not an error: control falls through to the redirect at the end.
            if (System.IO.File.Exists(filePath))
            {
                // ReadAllBytes loads the whole file into memory before sending, so memory use
                // grows with the log's size. The download name is the file-name part of the path;
                // for example a path ending in logs/a.log downloads as a.log.
                var fileBytes = System.IO.File.ReadAllBytes(filePath);
                return File(fileBytes, _(""), Path.GetFileName(filePath));
            }

            // Reached only when no file exists at the returned path; the redirect target names
            // pass through _.
            return RedirectToAction(_(""),_(""), new { area = _("")});
        }
    }
}
