/*
 * Entity pairing an old and a new email address within one store.
 */
using Nop.Core;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Domain
{
    public class SmartCampaignEmailRedirect : BaseEntity
    {
        public int StoreId { get; set; }
        public string OldEmail { get; set; }
        public string NewEmail { get; set; }
    }
}
