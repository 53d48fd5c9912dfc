namespace MelveVo.Plugin.Misc.StickerManager.Domain
{
    public enum AlignmentTypeAdjustment
    {
        /// <summary>
        /// Top-Left
        /// </summary>
        TopLeft = 0,
        /// <summary>
        /// Top-Right
        /// </summary>
        TopRight = 1,
        /// <summary>
        /// Left-Top
        /// </summary>
        LeftTop = 2,
        /// <summary>
        /// Left-Bottom
        /// </summary>
        LeftBottom = 3,
        /// <summary>
        /// Right-Top
        /// </summary>
        RightTop = 4,
        /// <summary>
        /// Right-Bottom
        /// </summary>
        RightBottom = 5,
        /// <summary>
        /// Bottom-Left
        /// </summary>
        BottomLeft = 6,
        /// <summary>
        /// Bottom-Right
        /// </summary>
        BottomRight = 7,
    }
}
