/*
 * Report severities start at 1, so the default value 0 matches no member.
 */
namespace MelveVo.Plugin.Misc.SmartCampaigns.Domain;

public enum ReportLevel
{
    Success = 1,
    Warning = 2,
    Error = 3
}
