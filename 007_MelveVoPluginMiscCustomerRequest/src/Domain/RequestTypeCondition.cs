/*
 * Holds one rule that limits a request type. The rule's kind and operator are stored as integer
 * columns with enum-typed views over them, and the compared value is kept either as text or as an
 * id.
 */
using Nop.Core;

namespace MelveVo.Plugin.Misc.CustomerRequests.Domain
{
    /// <summary>
    /// Represents a request type condition record
    /// </summary>
    public class RequestTypeCondition : BaseEntity
    {
        public RequestTypeCondition()
        {
            // New rules start in group 1, so a condition created without an explicit group joins
            // the first group rather than group 0.
            ConditionGroupId = 1;
        }
        public int RequestTypeId { get; set; }
        public int ConditionGroupId { get; set; }
        public int ConditionTypeId { get; set; }
        public int ConditionPropertyId { get; set; }
        public int ConditionOperatorId { get; set; }
        public string ConditionValue { get; set; }
        public int ConditionValueId { get; set; }



        /// <summary>
        /// Both directions cast with no range check, so an id with no matching member still reads
        /// back as that raw number.
        /// </summary>
        public ConditionTypeAdjustment ConditionType
        {
            get => (ConditionTypeAdjustment)ConditionTypeId;
            set => ConditionTypeId = (int)value;
        }
        public ConditionOperatorAdjustment ConditionOperator
        {
            get => (ConditionOperatorAdjustment)ConditionOperatorId;
            set => ConditionOperatorId = (int)value;
        }
    }
}
