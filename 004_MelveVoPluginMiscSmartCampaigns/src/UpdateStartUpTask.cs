/*
 * Runs at startup and updates the plugin's stored data step by step, but only when the plugin is
 * installed. Each version check that passes raises the stored Version, passes it to
 * UpdateInstallationScript on the object context and saves the settings, so a later run skips
 * steps already saved. The last step also moves a scheduled task from an older type name to the
 * current one.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Data;
using MelveVo.Plugin.Misc.SmartCampaigns.Logger;
using Nop.Core.Domain.Tasks;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Plugins;
using Nop.Services.Tasks;
using Nop.Core.Plugins;

namespace MelveVo.Plugin.Misc.SmartCampaigns
{
    public class UpdateStartUpTask : Nop.Core.Infrastructure.IStartupTask
    {
        public int Order
        {
            get { return 100; }
        }

        public void Execute()
        {
            var installedPlugin = EngineContext.Current.Resolve<IPluginFinder>().GetPluginDescriptorBySystemName(PluginLog.SystemName, LoadPluginsMode.InstalledOnly);
            // Returning here leaves settings and schema untouched when the plugin is missing or
            // not installed.
            if (installedPlugin == null || !installedPlugin.Installed)
                return;

            var settingService = EngineContext.Current.Resolve<ISettingService>();
            var context = EngineContext.Current.Resolve<SmartCampaignObjectContext>();

            var settings = EngineContext.Current.Resolve<SmartCampaignSettings>();

            // The checks build on each other: settings at version 0 pass all four, moving to 108,
            // 200, 214 and 319 in turn, while settings at 214 run only the last.
            if (settings.Version < 108)
            {
                settings.Version = 108;
                context.UpdateInstallationScript(settings.Version);
                settingService.SaveSetting(settings);
            }

            if (settings.Version < 200)
            {
                settings.Version = 200;
                context.UpdateInstallationScript(settings.Version);
                settingService.SaveSetting(settings);
            }

            if (settings.Version < 214)
            {
                settings.Version = 214;
                context.UpdateInstallationScript(settings.Version);
                settingService.SaveSetting(settings);
            }

            // Removing obsolated RunMessageQueueTask added for older versions

            if (settings.Version < 319)
            {
                settings.Version = 319;
                context.UpdateInstallationScript(settings.Version);
                settingService.SaveSetting(settings);

                var scheduleTaskService = EngineContext.Current.Resolve<IScheduleTaskService>();

                // With only the old type name registered, the task is renamed in place; with both
                // names present, the old task is deleted.
                var task = scheduleTaskService.GetTaskByType("MelveVo.Plugin.Misc.SmartCampaigns.Tasks.RunMessageQueueTask");
                if (task != null)
                {
                    if (scheduleTaskService.GetTaskByType("MelveVo.Plugin.Misc.SmartCampaigns.Task.RunMessageQueueTask") == null)
                    {
                        task.Type = "MelveVo.Plugin.Misc.SmartCampaigns.Task.RunMessageQueueTask";
                        scheduleTaskService.UpdateTask(task);
                    }
                    else
                        scheduleTaskService.DeleteTask(task);
                }
            }
        }
    }
}
