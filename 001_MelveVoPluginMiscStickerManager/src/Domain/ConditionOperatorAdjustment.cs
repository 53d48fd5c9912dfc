/*
 * Six comparison operators, fixed at the integer values 0 through 5.
 */
namespace MelveVo.Plugin.Misc.StickerManager.Domain
{
    public enum ConditionOperatorAdjustment
    {
        EqualTo = 0,
        NotEqualTo = 1,
        LessThan = 2,
        GreaterThan = 3,
        LessThanOrEqualTo = 4,
        GreaterThanOrEqualTo = 5
    }
}
