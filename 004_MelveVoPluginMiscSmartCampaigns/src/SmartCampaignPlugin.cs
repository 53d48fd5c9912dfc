/*
 * Hooks the Smart Campaign module into the nopCommerce plugin lifecycle: configuration link,
 * install, uninstall and version upgrade. InstallAsync adds locale resources, saves default
 * settings stamped with version 323, registers a recurring schedule task only when no task of that
 * type exists, and then calls the base install. UninstallAsync removes the plugin's locale
 * resources and settings, deletes a schedule task found by type if one exists, and then calls the
 * base uninstall. UpdateAsync runs a one-time migration for stored settings older than version
 * 323. Apart from the injected web helper, services are resolved from EngineContext when each
 * method runs.
 */
using System.Linq.Expressions;
using MelveVo.Plugin.Misc.SmartCampaigns.Data;
using MelveVo.Plugin.Misc.SmartCampaigns.Logger;
using Nop.Core;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;

namespace MelveVo.Plugin.Misc.SmartCampaigns;

/// <summary>
/// Represents the Smart Campaign plugin.
/// </summary>
public class SmartCampaignPlugin : BasePlugin, IMiscPlugin
{
    #region Fields

    private readonly IWebHelper _webHelper;

    #endregion

    #region Ctor

    public SmartCampaignPlugin(IWebHelper webHelper)
    {
        _webHelper = webHelper;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets a configuration page URL
    /// </summary>
    public override string GetConfigurationPageUrl()
    {
        // Joins the store location with the settings path constant, so that constant must be a
        // path relative to the store root.
        return $"{_webHelper.GetStoreLocation()}{PluginLog.SettingURL}";
    }

    /// <summary>
    /// Install the plugin
    /// </summary>
    public override async Task InstallAsync()
    {
        await InstallLocaleResources.InstallAsync();

        // Version 323 marks a fresh install as current, so the migration in UpdateAsync, guarded
        // by Version < 323, skips it.
        await EngineContext.Current.Resolve<ISettingService>().SaveSettingAsync(new SmartCampaignSettings
        {
            SerialNumber = "",
            UseRichEditorInMessageTemplates = true,
            showDebugInfo = false,
            Version = 323
        });

        var scheduleTaskService = EngineContext.Current.Resolve<IScheduleTaskService>();
        // Looking the task up by type first keeps a reinstall from adding a second task of the
        // same type. A value of 900 seconds gives a 15-minute interval.
        if (await scheduleTaskService.GetTaskByTypeAsync(PluginLog.BackupWarehouseSchedule) is null)
        {
            await scheduleTaskService.InsertTaskAsync(new ScheduleTask
            {
                Name = PluginLog.BackupWarehouseName,
                Seconds = 900, //it is in seconds - so 15mins
                Type = PluginLog.BackupWarehouseSchedule,
                Enabled = true,
                StopOnError = false
            });
        }

        await base.InstallAsync();
    }

    /// <summary>
    /// Uninstall the plugin
    /// </summary>
    public override async Task UninstallAsync()
    {
        // Locale resources are removed by the plugin's system name, before the settings and task
        // are removed.
        await InstallLocaleResources.UnInstallAsync(PluginLog.SystemName);
        await EngineContext.Current.Resolve<ISettingService>().DeleteSettingAsync<SmartCampaignSettings>();

        var scheduleTaskService = EngineContext.Current.Resolve<IScheduleTaskService>();
        var task = await scheduleTaskService.GetTaskByTypeAsync(PluginLog.BackupSchedule);
        if (task is not null)
        {
            await scheduleTaskService.DeleteTaskAsync(task);
        }

        await base.UninstallAsync();
    }

    /// <summary>
    /// The migration is chosen by the stored Version setting, not by currentVersion or
    /// targetVersion. Once it saves 323, later updates skip it.
    /// </summary>
    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        var settingService = EngineContext.Current.Resolve<ISettingService>();
        var dataProvider = EngineContext.Current.Resolve<SmartCampaignDataProvider>();
        var settings = EngineContext.Current.Resolve<SmartCampaignSettings>();
        var scheduleTaskService = EngineContext.Current.Resolve<IScheduleTaskService>();


        if (settings.Version < 323)
        {
            //1. Old translations are removed, and there are small changes in texts. 
            //The old ones must be deleted.
            const string resourceMask = "PLUGINS.MELVEVO.CAMPAIGN.BLOCKED"; //it is enough to remove only this
            var resourceRepository = EngineContext.Current.Resolve<IRepository<LocaleStringResource>>();
            // Contains matches the mask anywhere in the name, so a key such as
            // PLUGINS.MELVEVO.CAMPAIGN.BLOCKED.TITLE is removed too. The matches are loaded into a
            // list before they are deleted one by one.
            var resources = await resourceRepository.Table.Where(lsr => lsr.ResourceName.Contains(resourceMask)).ToListAsync();
            foreach (var resource in resources)
            {
                await resourceRepository.DeleteAsync(resource);
            }

            // Runs after the deletions, so the changed texts are added fresh rather than colliding
            // with the old keys.
            await InstallLocaleResources.UpdateAsync();

            //3. The settings remain the same.
            settings.Version = 323;

            //4. Deleted field in database   
            await dataProvider.UpdateAsync(settings.Version);
            // Saved after the database step. If dataProvider.UpdateAsync throws, the stored
            // Version stays below 323 and the whole migration runs again on the next update.
            await settingService.SaveSettingAsync(settings);

            //5. Task name changed
            var task = await scheduleTaskService.GetTaskByTypeAsync("MelveVo.Plugin.Misc.SmartCampaigns.SmartCampaignTask");
            // A task of the old type is moved to the new type when none of the new type exists.
            // Otherwise it is deleted, leaving one task either way.
            if (task != null)
            {
                var newTask = await scheduleTaskService.GetTaskByTypeAsync(PluginLog.BackupWarehouseSchedule);
                if (newTask == null)
                {
                    task.Type = PluginLog.BackupWarehouseSchedule;
                    await scheduleTaskService.UpdateTaskAsync(task);
                }
                else
                {
                    await scheduleTaskService.DeleteTaskAsync(task);
                }
            }
        }
    }

    #endregion
}
