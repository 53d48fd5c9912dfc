namespace MelveVo.Plugin.Misc.ShareYourOrder
{
    public static class Constants
    {
        /// <summary>
        /// The network the share page offers and rewards
        /// </summary>
        public const string FACEBOOK_TRACKNETWORK = "FaceBook";

        public const string BONUS_TEXT = "{0}{1}";

        public const string PERCENTAGE_SIGN = "%";
    }
}
