/*
 * Renders and saves the admin settings page for the plugin's sharing, discount, coupon and reward
 * options, and lets an administrator download or empty its log file. The GET Configure action
 * loads ShareYourOrderSettings for the active store scope. It copies each value, both enum option
 * lists, the per-language texts and the per-store override flags into a
 * ShareYourOrderSettingsModel, then returns the ConfigureSettings view. The POST Configure action
 * copies the model back, saves each field either globally or per store, and saves the localized
 * Title and SolicitationMessage. It then clears the settings cache, refreshes the registration
 * object and runs the GET action again, so the page shows what was stored. Every public action
 * first checks the ManageSettings permission.
 */
using MelveVo.Plugin.Misc.ShareYourOrder.Logger;
using MelveVo.Plugin.Misc.ShareYourOrder.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using Nop.Core;
using Nop.Core.Domain.Directory;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using System;
using System.IO;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.ShareYourOrder.Controllers
{
    /// <summary>
    /// Share Your Order Settings Controller
    /// </summary>
    [AuthorizeAdmin]
    [Area(AreaNames.Admin)]
    public class ShareYourOrderSettingsController : BasePluginController
    {

        private readonly ISettingService _settingService;
        private readonly ICurrencyService _currencyService;
        private readonly ILanguageService _languageService;
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly IPermissionService _permissionService;
        private readonly CurrencySettings _currencySettings;
        private readonly IStoreContext _storeContext;
        /// <summary>
        /// Holds the registration and expiry state that PluginExpired reads and Configure copies
        /// into the model. It is created with new in the constructor rather than injected, so each
        /// controller instance gets its own.
        /// </summary>
        private readonly TestDataPlugin _testDataPlugin;
        /// <summary>
        /// Passed to the logger when it is built, and checked by LogDebugInfoAsync before any debug
        /// message is written.
        /// </summary>
        private bool _showDebugInfo = false;
        /// <summary>
        /// Log writer whose file GetLogFile serves as a download and ClearLogFile empties.
        /// </summary>
        private readonly AllaVex _logger;
        /// <summary>
        /// ShareYourOrder Constructor
        /// </summary>
        /// <param name="settingService"><see cref="ISettingService"/></param>
        /// <param name="localizationService"><see cref="ILocalizationService"/></param>
        /// <param name="notificationService"><see cref="INotificationService"/></param>
        /// <param name="permissionService"><see cref="IPermissionService"/></param>
        public ShareYourOrderSettingsController(ISettingService settingService,
            ICurrencyService currencyService,
            ILanguageService languageService,
            ILocalizationService localizationService,
            INotificationService notificationService,
            IPermissionService permissionService,
            CurrencySettings currencySettings,
            IStoreContext storeContext)
        {
            // Services come from the dependency container. TestDataPlugin and the logger are built
            // directly here, and the logger gets the debug flag value it has at this point.
            _storeContext = storeContext;
            _currencyService = currencyService;
            _settingService = settingService;
            _languageService = languageService;
            _localizationService = localizationService;
            _notificationService = notificationService;
            _permissionService = permissionService;
            _currencySettings = currencySettings;
            _testDataPlugin = new TestDataPlugin();
            _showDebugInfo = false;
            _logger = new AllaVex(_showDebugInfo);
        }
        /// <summary>
        /// Writes the message through the logger only while the debug flag is true. Otherwise the
        /// task completes without any output.
        /// </summary>
        private async Task LogDebugInfoAsync(string message)
        {
            if (_showDebugInfo)
                await _logger.LogMessageAsync(message);
        }
        /// <summary>
        /// Queues an error banner for the admin page. The encode argument is passed unchanged to
        /// the notification service.
        /// </summary>
        private void LogError(string message, bool encode = true)
        {
            _notificationService.ErrorNotification(message,encode);
        }
        /// <summary>
        /// Queues a success banner for the admin page, in the same way as LogError.
        /// </summary>
        private void LogSuccess(string message, bool encode = true)
        {
            _notificationService.SuccessNotification(message, encode);
        }

        /// <summary>
        /// Builds a view path inside the plugin folder, so View can find templates outside the
        /// default controller folders. For example, "ConfigureSettings" becomes
        /// ~/Plugins/Misc.ShareYourOrder/Views/ConfigureSettings.cshtml.
        /// </summary>
        private string GetViewTemplate(string viewname)
        {
            return "~/Plugins/Misc.ShareYourOrder/Views/" + viewname + ".cshtml";
        }
        /// <summary>
        /// Adds at most one error banner. An expired plugin reports PluginExpired and skips the
        /// registration check; otherwise an unregistered plugin reports RestrictedData. A plugin
        /// that is registered and not expired adds nothing.
        /// </summary>
        private async Task PluginExpired()
        {
            if (_testDataPlugin.IsExpired)
                LogError(await _localizationService.GetResourceAsync("Plugin.Misc.ShareYourOrder.PluginExpired"));
            else if(!_testDataPlugin.IsRegisted)
                LogError(await _localizationService.GetResourceAsync("Plugin.Misc.ShareYourOrder.RestrictedData"));
        }

        [HttpGet]
        public async Task<IActionResult> Configure()
        {
            // Users without ManageSettings get the access-denied view before any setting or
            // resource is read.
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();
            // Updates the locale resources on every page load, before PluginExpired looks up its
            // resource texts at the end of this action.
            await InstallLocaleResources.UpdateAsync();
            // A scope of 0 means all stores. A positive id loads that store's values, falling back
            // to the shared values for keys that have no store-specific row.
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var shareYourOrderSettings = await _settingService.LoadSettingAsync<ShareYourOrderSettings>(storeScope);
            var model = new ShareYourOrderSettingsModel
            {
                ActiveStoreScopeConfiguration = storeScope,
                Enabled = shareYourOrderSettings.Enabled,
                FaceBookAppId = shareYourOrderSettings.FaceBookAppId,
                EnabledFaceBook = shareYourOrderSettings.EnabledFaceBook,
               
            };
            // Each enum member becomes one option. Its Value is the member name, which the POST
            // action parses back, and its Text comes from CommonHelper.ConvertEnum. Only the
            // member equal to the stored BonusType is marked Selected.
            foreach (BonusTypeAdjustment bta in Enum.GetValues(typeof(BonusTypeAdjustment)))
            {
                model.BonusTypeValues.Add(new Microsoft.AspNetCore.Mvc.Rendering.SelectListItem { Text = CommonHelper.ConvertEnum(bta.ToString()), Value = bta.ToString(), Selected = bta == shareYourOrderSettings.BonusType });
            }
            // Builds the picture type options the same way, with Selected set only on the stored
            // PictureType.
            foreach (PictureTypeAdjustment bta in Enum.GetValues(typeof(PictureTypeAdjustment)))
            {
                model.PictureTypeValues.Add(new Microsoft.AspNetCore.Mvc.Rendering.SelectListItem { Text = CommonHelper.ConvertEnum(bta.ToString()), Value = bta.ToString(), Selected = bta == shareYourOrderSettings.PictureType });
            }
                model.RewardPointsValue = shareYourOrderSettings.RewardPointsValue;
            model.ShowOnComplitedPage = shareYourOrderSettings.ShowOnComplitedPage;
            model.ShowForPaidOrder = shareYourOrderSettings.ShowForPaidOrder;

            model.MinOrderTotalAmount = shareYourOrderSettings.MinOrderTotalAmount;
            model.DiscountPercentage = shareYourOrderSettings.DiscountPercentage;
            model.DiscountAmount = shareYourOrderSettings.DiscountAmount;
            model.CouponExpiryTime = shareYourOrderSettings.CouponExpiryTime;
            model.CouponPrefix = shareYourOrderSettings.CouponPrefix;
            model.CouponSufix = shareYourOrderSettings.CouponSufix;
            model.ShowProductPrice = shareYourOrderSettings.ShowProductPrice;
            model.ImageUrl = shareYourOrderSettings.ImageUrl;
            model.SendShortDescription = shareYourOrderSettings.SendShortDescription;
            model.SendFullDescription = shareYourOrderSettings.SendFullDescription;
            // The POST action always saves SerialNumber and showDebugInfo at store 0, so these two
            // fields get no override flag below.
            model.SerialNumber = shareYourOrderSettings.SerialNumber;
            model.showDebugInfo = shareYourOrderSettings.showDebugInfo;
            model.Title = shareYourOrderSettings.Title;
            model.SolicitationMessage= shareYourOrderSettings.SolicitationMessage;
            model.WidgetZone = shareYourOrderSettings.WidgetZone;
            // AddLocalesAsync adds one locale entry per language and fills it through this lambda.
            // Store id 0 with both flags false asks for the text stored for that exact language,
            // without falling back to the default setting value.
            await AddLocalesAsync(_languageService, model.Locales, async (locale, languageId) =>
            {
                locale.Title = await _localizationService.GetLocalizedSettingAsync(shareYourOrderSettings, x => x.Title, languageId, 0, false, false);
                locale.SolicitationMessage = await _localizationService.GetLocalizedSettingAsync(shareYourOrderSettings, x => x.SolicitationMessage, languageId, 0, false, false);
            });
            // Override flags only apply when a single store is selected. At scope 0 they keep
            // their default value of false.
            if (storeScope > 0)
            {
                // Each flag is true when a store-specific row exists for that key. The form posts
                // the flag back, and the POST action uses it to decide whether to save or remove
                // that store's value.
                model.Enabled_OverrideForStore = await _settingService.SettingExistsAsync(shareYourOrderSettings, x => x.Enabled, storeScope);
                model.FaceBookAppId_OverrideForStore = await _settingService.SettingExistsAsync(shareYourOrderSettings, x => x.FaceBookAppId, storeScope);
                model.EnabledFaceBook_OverrideForStore = await _settingService.SettingExistsAsync(shareYourOrderSettings, x => x.EnabledFaceBook, storeScope);
                model.DiscountPercentage_OverrideForStore = await _settingService.SettingExistsAsync(shareYourOrderSettings, x => x.DiscountPercentage, storeScope);
                model.DiscountAmount_OverrideForStore = await _settingService.SettingExistsAsync(shareYourOrderSettings, x => x.DiscountAmount, storeScope);
                model.MinOrderTotalAmount_OverrideForStore = await _settingService.SettingExistsAsync(shareYourOrderSettings, x => x.MinOrderTotalAmount, storeScope);
                model.CouponExpiryTime_OverrideForStore = await _settingService.SettingExistsAsync(shareYourOrderSettings, x => x.CouponExpiryTime, storeScope);
                model.CouponPrefix_OverrideForStore = await _settingService.SettingExistsAsync(shareYourOrderSettings, x => x.CouponPrefix, storeScope);
                model.CouponSufix_OverrideForStore = await _settingService.SettingExistsAsync(shareYourOrderSettings, x => x.CouponSufix, storeScope);
                model.ShowProductPrice_OverrideForStore = await _settingService.SettingExistsAsync(shareYourOrderSettings, x => x.ShowProductPrice, storeScope);
                model.PictureType_OverrideForStore = await _settingService.SettingExistsAsync(shareYourOrderSettings, x => x.PictureType, storeScope);
                model.ImageUrl_OverrideForStore = await _settingService.SettingExistsAsync(shareYourOrderSettings, x => x.ImageUrl, storeScope);
                model.SendShortDescription_OverrideForStore = await _settingService.SettingExistsAsync(shareYourOrderSettings, x => x.SendShortDescription, storeScope);
                model.SendFullDescription_OverrideForStore = await _settingService.SettingExistsAsync(shareYourOrderSettings, x => x.SendFullDescription, storeScope);
                model.BonusType_OverrideForStore = await _settingService.SettingExistsAsync(shareYourOrderSettings, x => x.BonusType, storeScope);
                model.RewardPointsValue_OverrideForStore = await _settingService.SettingExistsAsync(shareYourOrderSettings, x => x.RewardPointsValue, storeScope);
                model.ShowOnComplitedPage_OverrideForStore = await _settingService.SettingExistsAsync(shareYourOrderSettings, x => x.ShowOnComplitedPage, storeScope);
                model.ShowForPaidOrder_OverrideForStore = await _settingService.SettingExistsAsync(shareYourOrderSettings, x => x.ShowForPaidOrder, storeScope);
                model.Title_OverrideForStore = await _settingService.SettingExistsAsync(shareYourOrderSettings, x => x.Title, storeScope);
                model.SolicitationMessage_OverrideForStore = await _settingService.SettingExistsAsync(shareYourOrderSettings, x => x.SolicitationMessage, storeScope);
                model.WidgetZone_OverrideForStore = await _settingService.SettingExistsAsync(shareYourOrderSettings, x => x.WidgetZone, storeScope);

            }
            // The registration state and store URL come from TestDataPlugin, not from the saved
            // settings.
            model.IsRegisted = _testDataPlugin.IsRegisted;
            model.StoreUrl = _testDataPlugin.StoreUrl;
            // Looks up the primary store currency by its configured id so that its currency code
            // can be placed on the model.
            var mainStoreCurrency = await _currencyService.GetCurrencyByIdAsync(_currencySettings.PrimaryStoreCurrencyId);
            model.PrimaryStoreCurrencyCode = mainStoreCurrency.CurrencyCode;
            // Runs after the model is fully built, so any expiry or registration error is queued
            // as a notification for the view returned below.
            await PluginExpired();
            return View(GetViewTemplate("ConfigureSettings"), model);
        }

        [HttpPost]
        public async Task<IActionResult> Configure(ShareYourOrderSettingsModel model)
        {
            // Checks permission before anything is read or written, as the GET action does.
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            // With invalid input nothing is saved. The GET action rebuilds the model from the
            // stored settings.
            if (!ModelState.IsValid)
                return await Configure();
            //load settings for a chosen store scope
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            // Loads the settings for the same scope, so any property not copied from the form
            // keeps its stored value when the object is saved.
            var shareYourOrderSettings = await _settingService.LoadSettingAsync<ShareYourOrderSettings>(storeScope);
            shareYourOrderSettings.Enabled = model.Enabled;
            shareYourOrderSettings.FaceBookAppId = model.FaceBookAppId;
            shareYourOrderSettings.EnabledFaceBook = model.EnabledFaceBook;
            shareYourOrderSettings.RewardPointsValue = model.RewardPointsValue;
            shareYourOrderSettings.ShowOnComplitedPage = model.ShowOnComplitedPage;
            shareYourOrderSettings.ShowForPaidOrder = model.ShowForPaidOrder;
            // An empty selection leaves the stored BonusType unchanged. A non-empty value must be
            // a member name or number, because Enum.Parse throws ArgumentException on any other
            // text.
            if (!string.IsNullOrEmpty(model.BonusType))
            shareYourOrderSettings.BonusType=(BonusTypeAdjustment) Enum.Parse(typeof(BonusTypeAdjustment),model.BonusType);
            // PictureType follows the same rule: an empty value keeps the stored choice, and
            // unknown text makes Enum.Parse throw.
            if (!string.IsNullOrEmpty(model.PictureType))
                shareYourOrderSettings.PictureType = (PictureTypeAdjustment)Enum.Parse(typeof(PictureTypeAdjustment), model.PictureType);
            shareYourOrderSettings.DiscountPercentage = model.DiscountPercentage;
            shareYourOrderSettings.DiscountAmount = model.DiscountAmount;
            shareYourOrderSettings.MinOrderTotalAmount = model.MinOrderTotalAmount;
            shareYourOrderSettings.CouponExpiryTime = model.CouponExpiryTime;
            shareYourOrderSettings.CouponPrefix = model.CouponPrefix;
            shareYourOrderSettings.CouponSufix = model.CouponSufix;
            shareYourOrderSettings.ShowProductPrice = model.ShowProductPrice;
            shareYourOrderSettings.ImageUrl = model.ImageUrl;
            shareYourOrderSettings.SendShortDescription = model.SendShortDescription;
            shareYourOrderSettings.SendFullDescription = model.SendFullDescription;
            shareYourOrderSettings.Title = model.Title;
            shareYourOrderSettings.SolicitationMessage = model.SolicitationMessage;
            shareYourOrderSettings.WidgetZone = model.WidgetZone;
            shareYourOrderSettings.showDebugInfo=model.showDebugInfo;
            // Null or empty input becomes "", and any other value has surrounding whitespace
            // trimmed. For example, "  ABC-1 " is stored as "ABC-1".
            shareYourOrderSettings.SerialNumber= string.IsNullOrEmpty(model.SerialNumber)?"":model.SerialNumber.Trim();
            // These two keys are saved at store 0 whatever scope is selected, so they apply to all
            // stores. The false argument skips clearing the cache on each save; ClearCacheAsync
            // below clears it once at the end.
            await _settingService.SaveSettingAsync(shareYourOrderSettings, x => x.showDebugInfo, 0, false);
            await _settingService.SaveSettingAsync(shareYourOrderSettings, x => x.SerialNumber, 0, false);
            // When the override flag is set or the scope is 0, this saves the value for
            // storeScope. When the flag is cleared for a specific store, it deletes that store's
            // row, so the store falls back to the shared value.
            await _settingService.SaveSettingOverridablePerStoreAsync(shareYourOrderSettings, x => x.Enabled, model.Enabled_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(shareYourOrderSettings, x => x.FaceBookAppId, model.FaceBookAppId_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(shareYourOrderSettings, x => x.EnabledFaceBook, model.EnabledFaceBook_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(shareYourOrderSettings, x => x.BonusType, model.BonusType_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(shareYourOrderSettings, x => x.RewardPointsValue, model.RewardPointsValue_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(shareYourOrderSettings, x => x.ShowOnComplitedPage, model.ShowOnComplitedPage_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(shareYourOrderSettings, x => x.ShowForPaidOrder, model.ShowForPaidOrder_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(shareYourOrderSettings, x => x.DiscountPercentage, model.DiscountPercentage_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(shareYourOrderSettings, x => x.DiscountAmount, model.DiscountAmount_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(shareYourOrderSettings, x => x.MinOrderTotalAmount, model.MinOrderTotalAmount_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(shareYourOrderSettings, x => x.CouponExpiryTime, model.CouponExpiryTime_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(shareYourOrderSettings, x => x.CouponPrefix, model.CouponPrefix_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(shareYourOrderSettings, x => x.CouponSufix, model.CouponSufix_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(shareYourOrderSettings, x => x.ShowProductPrice, model.ShowProductPrice_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(shareYourOrderSettings, x => x.PictureType, model.PictureType_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(shareYourOrderSettings, x => x.ImageUrl, model.ImageUrl_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(shareYourOrderSettings, x => x.SendShortDescription, model.SendShortDescription_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(shareYourOrderSettings, x => x.SendFullDescription, model.SendFullDescription_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(shareYourOrderSettings, x => x.Title, model.Title_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(shareYourOrderSettings, x => x.SolicitationMessage, model.SolicitationMessage_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(shareYourOrderSettings, x => x.WidgetZone, model.WidgetZone_OverrideForStore, storeScope, false);
            // localization. no multi-store support for localization yet.
            foreach (var localized in model.Locales)
            {
                // Localized texts are saved per language with no store id, so all stores share
                // them. Each language posted in model.Locales produces two saves.
                await _localizationService.SaveLocalizedSettingAsync(shareYourOrderSettings,
                    x => x.Title,
                    localized.LanguageId,
                    localized.Title);
                await _localizationService.SaveLocalizedSettingAsync(shareYourOrderSettings,
                        x => x.SolicitationMessage,
                        localized.LanguageId,
                        localized.SolicitationMessage);
            }

            //now clear settings cache
            await _settingService.ClearCacheAsync();

            //refresh register
            await  _testDataPlugin.RefreshRegisterAsync();
            // The success notice is queued before the GET action runs again. That action reloads
            // from the now-cleared cache and may add expiry or registration errors after this
            // notice.
            var msg = await _localizationService.GetResourceAsync("Plugin.Misc.ShareYourOrder.ConfigSaved");
            LogSuccess(msg);
            // Returns the GET action's result directly instead of redirecting, so the same
            // response shows the freshly reloaded values.
            return  await Configure();
        }

        /// <summary>
        /// Empties the log file through the logger, then redirects to the settings page in the
        /// admin area. The posted model is not read.
        /// </summary>
        public async Task<IActionResult> ClearLogFile(ShareYourOrderSettingsModel model)
        {
            //validate permission
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();
            _logger.ClearLogFile();
            return RedirectToAction("Configure", "ShareYourOrderSettings", new { area = "Admin" } );
        }
        
        public async Task<IActionResult> GetLogFile()
        {
            //validate permission
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();
            // The logger supplies the raw file contents, or null when there is nothing to send.
            var reportBytes = await _logger.ReadAllBytesAsync();
            var reportMimeType = "text/plain";

            // A non-null result is downloaded as plain text, named after the file-name part of the
            // logger's path. A null result falls through to the redirect below.
            if (reportBytes != null)
                return File(reportBytes, reportMimeType, Path.GetFileName(_logger.GetLogFilePath()));
            return RedirectToAction("Configure", "ShareYourOrderSettings", new { area = "Admin" });
        }
    }
}
