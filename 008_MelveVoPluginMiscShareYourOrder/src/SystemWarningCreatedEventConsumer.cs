/*
 * Adds a warning to the admin system-warnings list when the plugin is enabled and a TestDataPlugin
 * check reports IsExpired or an unregistered state. The warning text is a localized resource
 * prefixed with the plugin's system name.
 */
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Web.Areas.Admin.Models.Common;
using MelveVo.Plugin.Misc.ShareYourOrder.Logger;
using Nop.Core.Domain.Messages;
using Nop.Services.Configuration;
using Nop.Core.Domain.Cms;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.ShareYourOrder
{
    public class SystemWarningCreatedEventConsumer : IConsumer<SystemWarningCreatedEvent>
    {
        private readonly ILocalizationService _localizationService;
        private readonly ShareYourOrderSettings _pluginSettings;
        public SystemWarningCreatedEventConsumer
            (
            ILocalizationService localizationService,
            ShareYourOrderSettings pluginSettings
            )
        {
            _localizationService = localizationService;
            _pluginSettings = pluginSettings;
        }

        /// <summary>
        /// Handle event
        /// </summary>
        /// <param name="eventMessage">Event</param>
        public async System.Threading.Tasks.Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
        {
            // A disabled plugin adds no warning, whatever the check would report.
            if (_pluginSettings.Enabled)
            {
                string warningMessage = "";
                // A new TestDataPlugin is created each time the event is handled.
                var objLicence = new TestDataPlugin();
                // IsExpired is checked first, so when it is true the unregistered message is never
                // chosen.
                if (objLicence.IsExpired)
                {
                    warningMessage = await _localizationService.GetResourceAsync("MelveVo.Plugin.Misc.ShareOrder.MelveVo.Plugin.Misc.ShareOrder.ExpiredLicence");
                }
                else if (objLicence.IsRegisted == false)
                {
                    warningMessage = await _localizationService.GetResourceAsync("MelveVo.Plugin.Misc.ShareOrder.MelveVo.Plugin.Misc.ShareOrder.UnregisteredLicence");
                }

                // An empty message, which happens when neither check matched or the resource
                // lookup returned nothing, adds no entry.
                if (!string.IsNullOrEmpty(warningMessage))
                {
                    eventMessage.SystemWarnings.Add(new SystemWarningModel
                    {
                        Level = SystemWarningLevel.Warning,
                        Text = PluginLog.SystemName + "</br>" + warningMessage,
                        DontEncode = true
                    });
                }
            }
        }
    }
}
