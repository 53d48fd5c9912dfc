/*
 * Scheduled job that sends campaign emails through ISmartCampaignProcessingService each time the
 * scheduler runs it. It first checks that the plugin is installed and exits quietly if it is not.
 * Any exception from sending is logged rather than rethrown.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Logger;
using MelveVo.Plugin.Misc.SmartCampaigns.Services;
using Nop.Core.Domain.Customers;
using Nop.Core.Infrastructure;
using Nop.Plugin.MelveVo.Misc.SmartCampaigns.Enums;
using Nop.Services.Logging;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;

namespace MelveVo.Plugin.Misc.SmartCampaigns;

/// <summary>
/// The task class
/// </summary>
public class SmartCampaignTask : IScheduleTask
{
    #region Fields

    private readonly IPluginService _pluginService;

    #endregion

    #region Ctor

    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="pluginService">The plugin service</param>
    public SmartCampaignTask(IPluginService pluginService)
    {
        _pluginService = pluginService;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Executes a task
    /// </summary>
    public async Task ExecuteAsync()
    {
        var pluginDescriptor = await _pluginService.GetPluginDescriptorBySystemNameAsync<IPlugin>(
            PluginLog.SystemName, LoadPluginsMode.InstalledOnly);

        // Exits when the descriptor is missing or not installed, so a task left registered does
        // nothing.
        if (pluginDescriptor == null || !pluginDescriptor.Installed)
        {
            return;
        }

        // Catching here keeps a sending failure from reaching the scheduler. The error is logged
        // under the plugin system name joined with the task name.
        try
        {
            await EngineContext.Current.Resolve<ISmartCampaignProcessingService>().SendEmailsAsync();
        }
        catch (Exception e)
        {
            await EngineContext.Current.Resolve<ILogger>().ErrorAsync(
                $"{PluginLog.SystemName}.{TaskName.SendingEmailTask}", e);
        }
    }

    #endregion
}
