/*
 * Runs at startup to apply a one-time data update to level 209 through the data provider, but only
 * when the plugin is installed. Afterwards it records 209 in the plugin settings.
 */
using MelveVo.Plugin.Misc.CustomerRequests.Data;
using MelveVo.Plugin.Misc.CustomerRequests.Logger;
using Nop.Core.Infrastructure;
using Nop.Core.Plugins;
using Nop.Services.Configuration;
using Nop.Services.Plugins;

namespace MelveVo.Plugin.Misc.CustomerRequests
{
    public class UpdateStartUpTask : IStartupTask
    {
        public void Execute()
        {
            var pluginFinder = EngineContext.Current.Resolve<IPluginFinder>();
            var plugin = pluginFinder.GetPluginDescriptorBySystemName(PluginLog.SystemName, LoadPluginsMode.InstalledOnly);

            // When the plugin is not installed, the settings and data provider are never resolved.
            if (plugin == null || !plugin.Installed)
            {
                return;
            }

            var settingService = EngineContext.Current.Resolve<ISettingService>();
            var objContext = EngineContext.Current.Resolve<CustomerRequestsDataProvider>();
            var settings = EngineContext.Current.Resolve<CustomerRequestsSettings>();

            // This version check makes the update run once; a stored 209 or higher skips it.
            if (settings.Version >= 209)
            {
                return;
            }

            // If Update throws, the version is never saved, so the update is tried again on the
            // next startup.
            objContext.Update(209);

            settings.Version = 209;
            settingService.SaveSetting(settings);
        }

        public int Order => 100;
    }
}
