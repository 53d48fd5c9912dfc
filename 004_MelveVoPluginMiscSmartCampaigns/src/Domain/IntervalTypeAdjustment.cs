/*
 * Units for an interval setting: minutes, hours or days, numbered 0 to 2.
 */
namespace MelveVo.Plugin.Misc.SmartCampaigns.Domain;

public enum IntervalTypeAdjustment
{
    Minutes = 0,
    Hours = 1,
    Days = 2,
}
