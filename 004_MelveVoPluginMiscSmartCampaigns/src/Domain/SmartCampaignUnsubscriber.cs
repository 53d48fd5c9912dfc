/*
 * Entity recording one email address against a store id.
 */
using Nop.Core;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Domain
{
    public class SmartCampaignUnsubscriber : BaseEntity
    {
        public int StoreId { get; set; }
        public string Email { get; set; }
    }
}
