/*
 * Search filter for the message queue grid, limited to one smart campaign by its id.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Models;

public record MessageQueueSearchModel : BaseSearchModel
{
    public int SmartCampaignId { get; set; }
}
