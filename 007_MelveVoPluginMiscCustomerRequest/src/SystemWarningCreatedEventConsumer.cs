/*
 * Adds at most one system warning describing the plugin's license state when the platform gathers
 * system warnings. An expired state takes precedence: when it holds, the not-registered message is
 * never produced. When neither condition holds, the warning list is left unchanged. The text is
 * prefixed with the plugin's log system name and flagged not to be encoded.
 */
using MelveVo.Plugin.Misc.CustomerRequests.Logger;
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Web.Areas.Admin.Models.Common;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.CustomerRequests
{
    /// <summary>
    /// Represents the warning service for system consumer
    /// </summary>
    public class SystemWarningCreatedEventConsumer : IConsumer<SystemWarningCreatedEvent>
    {
        private readonly ILocalizationService _localizationService;

        public SystemWarningCreatedEventConsumer(ILocalizationService localizationService)
        {
            _localizationService = localizationService;
        }

        /// <summary>
        /// Handle system warning created event
        /// </summary>
        /// <param name="eventMessage">Event</param>
        public async Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
        {
            var warning = string.Empty;
            // A fresh instance is created on each event, so the license state is read anew every
            // time warnings are gathered.
            var testData = new TestDataPlugin();
            if (testData.IsExpired)
            {
                warning = await _localizationService.GetResourceAsync("Plugins.FN.CustomerRequests.Warnings.Expire");
            }
            else
            {
                if (!testData.IsRegisted)
                {
                    warning = await _localizationService.GetResourceAsync("Plugins.FN.CustomerRequests.Warnings.NotRegisted");
                }
            }

            // An empty string here means the license state is fine, so no entry is added.
            if (string.IsNullOrEmpty(warning))
                return;

            // The text is flagged to be shown without encoding, so the localized resource must
            // already be safe for display as markup.
            eventMessage.SystemWarnings.Add(new SystemWarningModel()
            {
                Level = SystemWarningLevel.CopyrightRemovalKey,
                Text = $"{PluginLog.SystemName}: {warning}",
                DontEncode = true
            });
        }
    }
}
