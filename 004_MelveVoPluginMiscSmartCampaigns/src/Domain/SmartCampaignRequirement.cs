/*
 * Entity for one filter rule of a campaign, held as category, property, operator and value
 * strings. The IsGroup flag, a nullable ParentId and a nullable group interaction type let rows
 * form groups. The constants list the operator names as strings.
 */
using Nop.Core;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Domain
{
    public class SmartCampaignRequirement : BaseEntity
    {
        /// <summary>
        /// These are stored as plain text in RequirementOperator, so changing a value would stop it
        /// matching rows saved earlier.
        /// </summary>
        public const string EQUALS_OPERATOR = "Equals";
        public const string NOT_EQUALS_OPERATOR = "NotEquals";
        public const string CONTAINS_OPERATOR = "Contains";
        public const string NOT_CONTAINS_OPERATOR = "NotContains";
        public const string STARTS_OPERATOR = "StartsWith";
        public const string NOT_STARTS_OPERATOR = "NotStartsWith";
        public const string ENDS_OPERATOR = "EndsWith";
        public const string NOT_ENDS_OPERATOR = "NotEndsWith";
        public const string GREATER_THEN_OPERATOR = "GreaterThan";
        public const string GREATER_THEN_OR_EQUALS_OPERATOR = "GreaterThanOrEquals";
        public const string LESS_THEN_OPERATOR = "LessThan";
        public const string LESS_THEN_OR_EQUALS_OPERATOR = "LessThanOrEquals";

        public int SmartCampaignId { get; set; }
        public bool ForAllCart { get; set; }
        public int? ParentId { get; set; }
        public int? InteractionTypeId { get; set; }
        public bool IsGroup { get; set; }
        /// <summary>
        /// A null InteractionTypeId maps to null and back. A non-null id is cast with no range
        /// check.
        /// </summary>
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
