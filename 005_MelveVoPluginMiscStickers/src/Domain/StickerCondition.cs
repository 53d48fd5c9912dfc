/*
 * A stored rule attached to a sticker, holding numeric ids for operator, property, type and value,
 * plus a free-text value and a group number. The two enum properties are typed views over the
 * stored ints, so reading or writing either one goes through the matching id column.
 */
namespace MelveVo.Plugin.Misc.Stickers.Domain
{
    using Newtonsoft.Json;
    using Nop.Core;

    public class StickerCondition : BaseEntity
    {
        public StickerCondition()
        {
            // New conditions start in group 1 unless a caller sets another group.
            this.ConditionGroupId = 1;
        }

        public int ConditionOperatorId { get; set; }

        public int ConditionPropertyId { get; set; }

        public int ConditionTypeId { get; set; }

        public string ConditionValue { get; set; }

        public int ConditionValueId { get; set; }

        public int ConditionGroupId { get; set; }

        public int StickerId { get; set; }

        [JsonIgnore]
        public virtual StickerRecord Sticker { get; set; }

        public ConditionTypeAdjustment ConditionType
        {
            // The cast does not check the range: an id with no matching enum member yields an
            // unnamed enum value rather than an error.
            get => 
                ((ConditionTypeAdjustment) this.ConditionTypeId);
            set => 
                this.ConditionTypeId = (int) value;
        }

        public ConditionOperatorAdjustment ConditionOperator
        {
            get => 
                ((ConditionOperatorAdjustment) this.ConditionOperatorId);
            set => 
                this.ConditionOperatorId = (int) value;
        }
    }
}
