/*
 * Entity linking a campaign to one product id, plus an AttributesXml string.
 */
using Nop.Core;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Domain
{
    public class SmartCampaignProduct : BaseEntity
    {
        public int SmartCampaignId { get; set; }
        public int ProductId { get; set; }
        public string AttributesXml { get; set; }
    }
}
