/*
 * Backs the plugin's admin settings page, and each action requires the campaigns create/edit
 * permission. The GET Configure action builds the settings model from the plugin settings, the
 * GDPR and admin-area flags and the license details from _plugin, then renders the settings view.
 * The POST action merges the posted model into the stored settings, saves them, drops the settings
 * cache and refreshes the plugin's registration before re-rendering through GET Configure. The
 * remaining actions clear or download the log file through _logger, or renew the trial and then
 * redirect back to a tab of the settings page.
 */
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Gdpr;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Framework.Mvc.Filters;
using MelveVo.Plugin.Misc.SmartCampaigns.Logger;
using System.Linq.Expressions;
using MelveVo.Plugin.Misc.SmartCampaigns.Models;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Controllers;

public class SmartCampaignSettingsController : BaseAdminController
{
    private readonly ISettingService _settingService;
    private readonly IStaticCacheManager _staticCacheManager;
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;

    private readonly TestDataPlugin _plugin;
    private readonly AllaVex _logger;
    /// <summary>
    /// Read once in the constructor, so saving a new showDebugInfo value in the POST action does
    /// not change logging for this controller instance.
    /// </summary>
    private bool _enableLog = false;
    #region Ctor

    public SmartCampaignSettingsController(ISettingService settingService,
        IStaticCacheManager staticCacheManager,
        ILocalizationService localizationService,
        INotificationService notificationService,
        SmartCampaignSettings smartCampaignSettings,
        TestDataPlugin plugin,
        AllaVex allaVex)
    {
        _settingService = settingService;
        _staticCacheManager = staticCacheManager;
        _localizationService = localizationService;
        _notificationService = notificationService;

        _plugin = plugin;

        _enableLog = smartCampaignSettings.showDebugInfo;

        _logger = allaVex;
    }

    #endregion

    #region Utilites
    private void Errors(string message, bool encode = true)
    {
        _notificationService.ErrorNotification(message, encode);
    }

    private void Success(string message, bool encode = true)
    {
        _notificationService.SuccessNotification(message, encode);
    }

    #endregion

    #region Method

    /// <summary>
    /// Builds the view path by joining VIEW_PATH, the page name and the extension, so a page "X"
    /// gives VIEW_PATH + "X.cshtml".
    /// </summary>
    private string GetViewPath(string page)
    {
        return PLUGIN.VIEW_PATH + page + ".cshtml";
    }
    private async Task ShowMessageAboutLicenseAsync()
    {
        string message = await _plugin.GetMessageAboutLicenceAsync();
        // A null or empty message means there is nothing to report, so no error notification is
        // added.
        if (!string.IsNullOrEmpty(message))
        {
            Errors(message);
        }
    }

    private async Task DebugToFileAsync(string message)
    {
        // Logging to file happens only when showDebugInfo was set at construction; otherwise the
        // message is dropped.
        if (_enableLog)
        {
            await _logger.LogMessageAsync(message);
        }
    }

    #endregion

    #region Configure

    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> Configure()
    {
        await InstallLocaleResources.UpdateAsync();

        // Loaded fresh on each call, so after a POST the view shows the values just saved.
        var smartCampaignSettings = await _settingService.LoadSettingAsync<SmartCampaignSettings>();
        var model = smartCampaignSettings.ToSettingsModel<SmartCampaignSettingsModel>();

        model.GdprEnabled = (await _settingService.LoadSettingAsync<GdprSettings>()).GdprEnabled;

        model.AdminAreaUseRichEditorInMessageTemplates =
            (await _settingService.LoadSettingAsync<AdminAreaSettings>()).UseRichEditorInMessageTemplates;



        model.LicenseStatus = await _plugin.GetLicenseStatusAsync();
        model.StoreUrl = await _plugin.GetStoreUrlAsync();
        model.TrialPeriodEnd = _plugin.GetTrialPeriodEnd();

        await ShowMessageAboutLicenseAsync();

        return View(GetViewPath(PAGE.SETTINGS), model);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> Configure(SmartCampaignSettingsModel model)
    {
        var smartCampaignSettings = await _settingService.LoadSettingAsync<SmartCampaignSettings>();
        // The posted values are mapped onto the loaded instance rather than onto a new one.
        smartCampaignSettings = model.ToSettings(smartCampaignSettings);

        await _settingService.SaveSettingAsync(smartCampaignSettings);

        // Removes the cached dictionary of all settings so later loads read the saved values
        // instead of the cached ones.
        await _staticCacheManager.RemoveAsync(NopSettingsDefaults.SettingsAllAsDictionaryCacheKey);

        await _plugin.RefreshRegisterAsync();

        Success(await _localizationService.GetResourceAsync(RES.SAVED));

        // Calls the GET action directly instead of redirecting, so the success notice and any
        // license message appear in this same response.
        return await Configure();
    }

    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public IActionResult ClearLogFile()
    {
        _logger.ClearLogFile();
        // Sends tabIndex "log-file" as a route value to the settings page after the log is
        // cleared.
        return RedirectToAction("Configure", "SmartCampaignSettings", new { tabIndex = "log-file" });
    }

    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> GetLogFile()
    {
        byte[]? logFileContent = await _logger.ReadAllBytesAsync();
        // Null content means there is nothing to download, so the action falls back to the
        // redirect instead of sending an empty file.
        if (logFileContent != null)
        {
            return File(logFileContent, "text/plain", Path.GetFileName(_logger.GetLogFilePath()));
        }
        return RedirectToAction("Configure", "SmartCampaignSettings", new { tabIndex = "log-file" });
    }

    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> ExtendTrial()
    {
        var test = await _plugin.RenewTrialPeriodAsync();
        // On failure, the plugin's debug text goes to the log only when debug logging is enabled,
        // and errors are shown only if the plugin reports some, so a failure can produce no
        // visible message.
        if (!test)
        {
            var debug = _plugin.GetDebug();
            await DebugToFileAsync(debug);
            if (_plugin.HasErrors())
            {
                foreach (var item in _plugin.GetErrors())
                {
                    Errors(item, true);
                }
            }
        }
        else
        {
            Success("The Trial period was successfully expanded");
        }

        // Both outcomes end on the license tab, where the notifications added above are displayed.
        return RedirectToAction("Configure", "SmartCampaignSettings", new { tabIndex = "license" });
    }

    #endregion
}
