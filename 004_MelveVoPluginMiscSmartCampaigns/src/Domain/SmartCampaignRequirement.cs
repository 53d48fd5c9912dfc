using Nop.Core;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Domain
{
    public class SmartCampaignRequirement : BaseEntity
    {
        public int SmartCampaignId { get; set; }
        public bool ForAllCart { get; set; }
        public int? ParentId { get; set; }
        public int? InteractionTypeId { get; set; }
        public bool IsGroup { get; set; }
        public GroupInteractionType? InteractionType
        {
            get => (GroupInteractionType?)InteractionTypeId;
            set => InteractionTypeId = (int?)value;
        }
        public string RequirementCategory { get; set; }
        public string RequirementProperty { get; set; }
        public string RequirementOperator { get; set; }
        public string RequirementValue { get; set; }
    }
}
