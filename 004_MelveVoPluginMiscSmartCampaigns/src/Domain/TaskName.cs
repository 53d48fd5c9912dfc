namespace Nop.Plugin.MelveVo.Misc.SmartCampaigns.Enums;

/// <summary>The part's scheduled jobs, as named in the log.</summary>
public enum TaskName
{
    SendingEmailTask
}
