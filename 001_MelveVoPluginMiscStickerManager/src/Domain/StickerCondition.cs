using Nop.Core;

namespace MelveVo.Plugin.Misc.StickerManager.Domain
{
    /// <summary>
    /// Represents a mapping record of a sticker and a condition
    /// </summary>
    public class StickerCondition : BaseEntity
    {

        #region Ctor
        public StickerCondition()
        {
            this.ConditionGroupId = 1;
        }
        #endregion

        /// <summary>
        /// Gets or sets the sticker identifier
        /// </summary>
        public int StickerId { get; set; }

        /// <summary>
        /// Gets or sets the group identifier
        /// </summary>
        public int ConditionGroupId { get; set; }

        /// <summary>
        /// Gets or sets the ConditionTypeId
        /// </summary>
        public int ConditionTypeId { get; set; }
        public ConditionTypeAdjustment ConditionType
        {
            get => (ConditionTypeAdjustment)ConditionTypeId;
            set => ConditionTypeId = (int)value;
        }

        /// <summary>
        /// Gets or sets the Condition Property Id
        /// </summary>
        public int ConditionPropertyId { get; set; }


        /// <summary>
        /// Gets or sets the ConditionOperatorId
        /// </summary>
        public int ConditionOperatorId { get; set; }
        public ConditionOperatorAdjustment ConditionOperator
        {
            get => (ConditionOperatorAdjustment)ConditionOperatorId;
            set => ConditionOperatorId = (int)value;
        }

        /// <summary>
        /// Gets or sets the ConditionValue
        /// </summary>

        public string ConditionValue { get; set; }

        
        /// <summary>
        /// Gets or sets the ConditionValue TypeId
        /// </summary>

        public int ConditionValueId { get; set; }






    }
}
