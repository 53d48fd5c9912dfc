/*
 * Condition sources, numbered 0 to 2, with None as the zero default.
 */
namespace MelveVo.Plugin.Misc.StickerManager.Domain
{
    public enum ConditionTypeAdjustment
    {
        None = 0,
        Product = 1,
        ProductSpecification = 2,
    }
}
