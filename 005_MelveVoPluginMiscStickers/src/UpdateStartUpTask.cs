using System;
using MelveVo.Plugin.Misc.Stickers.Data;
using MelveVo.Plugin.Misc.Stickers.Logger;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Plugins;

namespace MelveVo.Plugin.Misc.Stickers
{
    /// <summary>
    /// Represents object for the update record to the database
    /// </summary>
    public class UpdateStartUpTask : Nop.Core.Infrastructure.IStartupTask
    {
        /// <summary>
        /// Update script record
        /// </summary>
        public void Execute()
        {
            // The null-conditional covers a missing descriptor, so an absent or uninstalled add-on
            // skips the update and its tables are never touched.
            if (EngineContext.Current.Resolve<IPluginService>().GetPluginDescriptorBySystemName<IPlugin>(PluginLog.SystemName)?.Installed != true)
                return;

            var settingService = EngineContext.Current.Resolve<ISettingService>();
            var dbContext = EngineContext.Current.Resolve<StickersObjectContext>();
            var setting = EngineContext.Current.Resolve<StickersSettings>();

            // Any stored version below 204 is raised to exactly 204; one at or above it leaves
            // settings and database alone.
            if (setting.Version < 204)
            {
                setting.Version = 204;
                // The database script runs before the settings are saved, so a failing script
                // leaves the old version stored and runs again at the next start.
                dbContext.UpdateInstallationScript(setting.Version);
                settingService.SaveSetting(setting);
            }
        }

        /// <summary>
        /// Gets order of this startup task implementation
        /// </summary>
        public int Order => 100;
    }
}
