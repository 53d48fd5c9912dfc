/*
 * Declares bonus and picture adjustment kinds; both None members carry the value 3.
 */
namespace MelveVo.Plugin.Misc.ShareYourOrder
{
    public enum BonusTypeAdjustment
    {
        Percent,
        Amount,
        RewardPoints,
        None
    }

    public enum PictureTypeAdjustment
    {
        Product,
        Static,
        None = 3
    }
}
