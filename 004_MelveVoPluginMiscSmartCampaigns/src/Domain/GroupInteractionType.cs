/*
 * Two ways to combine conditions: And is 0 and Or is 2.
 */
namespace MelveVo.Plugin.Misc.SmartCampaigns.Domain;

public enum GroupInteractionType
{
    And = 0,
    Or = 2,
}
