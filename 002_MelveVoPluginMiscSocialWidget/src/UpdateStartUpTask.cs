/*
 * Runs at application startup to upgrade the plugin's stored data. It returns early unless the
 * plugin found under PluginLog.SystemName exists and is installed, so an absent or uninstalled
 * plugin is never touched. It then compares the saved settings Version with 201 and, if it is
 * lower, saves the new version and runs the object context's update script.
 */
using MelveVo.Plugin.Misc.SocialWidget.Data;
using MelveVo.Plugin.Misc.SocialWidget.Logger;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Customers;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.DependencyManagement;
using Nop.Services.Configuration;
using Nop.Services.Plugins;
using Nop.Web.Framework.Infrastructure;
using System;

namespace MelveVo.Plugin.Misc.SocialWidget
{
    public class UpdateStartUpTask : IStartupTask
    {
        public void Execute()
        {
            var pluginService = EngineContext.Current.Resolve<IPluginService>();
            var category = pluginService.GetPluginDescriptorBySystemName<IPlugin>(PluginLog.SystemName);

            if (category == null)
                return;
            if (!category.Installed)
                return;

            var _settingService = EngineContext.Current.Resolve<ISettingService>();

            var _objectContext = EngineContext.Current.Resolve<SocialWidgetObjectContext>();

            var settings = EngineContext.Current.Resolve<SocialWidgetSettings>();

            // Worked case: a stored Version of 200 becomes 201, is saved, and
            // UpdateInstallationScript receives 201, while a stored 201 does nothing. The save
            // comes before the script, so if the script fails, the next startup still sees 201 and
            // skips it.
            if (settings.Version < 201)
            {
                settings.Version = 201;

                _settingService.SaveSetting(settings);

                _objectContext.UpdateInstallationScript(settings.Version);
            }

        }

        public int Order
        {
            get { return 100; }
        }
    }
}
