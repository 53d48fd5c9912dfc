/*
 * Adds an entry to the admin system-warnings list when a TestDataPlugin instance reports IsExpired
 * or, failing that, reports IsRegisted as false. The text comes from a localized resource and is
 * prefixed with PluginLog.SystemName. When neither condition holds, the event is left untouched.
 */
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.StickerManager.Logger;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Web.Areas.Admin.Models.Common;

namespace MelveVo.Plugin.Misc.StickerManager
{
    public class SystemWarningCreatedEventConsumer : IConsumer<SystemWarningCreatedEvent>
    {
        private readonly ILocalizationService _localizationService;

        public SystemWarningCreatedEventConsumer(ILocalizationService localizationService)
        {
            _localizationService = localizationService;
        }

        public async Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
        {
            string message = "";
            TestDataPlugin wat = new TestDataPlugin();
            // Expiry is checked first, so an instance that is both expired and unregistered gets
            // only the expiry message.
            if (wat.IsExpired)
            {
                message = await _localizationService.GetResourceAsync("MelveVo.StickerManager.LicenseHasExpired");
            }
            else if (!wat.IsRegisted)
            {
                message = await _localizationService.GetResourceAsync("MelveVo.StickerManager.NotRegister");
            }
            // An empty message means neither check fired, or the resource lookup itself returned
            // empty; either way no warning is added.
            if (string.IsNullOrEmpty(message))
                return;
            
            // DontEncode is true, so the resource text is shown without HTML encoding.
            eventMessage.SystemWarnings.Add(new SystemWarningModel
            {
                Level = SystemWarningLevel.CopyrightRemovalKey,
                Text = PluginLog.SystemName + ": " + message,
                DontEncode = true
            });
        }
    }
}
