/*
 * Adds a license message to the admin system warnings whenever that list is built. The text comes
 * from TestDataPlugin. A null or empty result adds nothing, and any other result is prefixed with
 * the plugin system name.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Logger;
using Nop.Services.Events;
using Nop.Web.Areas.Admin.Models.Common;

namespace MelveVo.Plugin.Misc.SmartCampaigns;

// System warning about license
public class SystemWarningCreatedEventConsumer : IConsumer<SystemWarningCreatedEvent>
{
    private readonly TestDataPlugin _vsn;

    public SystemWarningCreatedEventConsumer(TestDataPlugin vsn)
    {
        _vsn = vsn;
    }

    public async Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
    {
        var res = await _vsn.GetMessageAboutLicenceAsync();
        if (string.IsNullOrEmpty(res))
            return;

        // DontEncode makes the text render as HTML rather than as escaped text.
        eventMessage.SystemWarnings.Add(new SystemWarningModel
        {
            Level = SystemWarningLevel.CopyrightRemovalKey,
            Text = PluginLog.SystemName + ":" + res,
            DontEncode = true
        });
    }
}
