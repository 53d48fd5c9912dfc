/*
 * Holds the string constants for social buttons: the content kinds a button can share and the
 * button identifiers.
 */
namespace MelveVo.Plugin.Misc.SocialWidget.Domain
{
    /// <summary>
    /// Kinds of content a button shares
    /// </summary>
    public static class SocialWidgetPatterns
    {
        /// <summary>
        /// Each kind is a lowercase word. A record's setting pairs a button with one of these as
        /// button/pattern.
        /// </summary>
        public const string VideoSocialTrem = "video";
        public const string PhotoSocialTrem = "photo";
        public const string AudioSocialTrem = "audio";
        public const string LinkSocialTrem = "link";
        public const string PageSocialTrem = "page";
        public const string Other = "other";
    }

    /// <summary>
    /// Buttons; the prefix names the network whose setting enables the button
    /// </summary>
    public static class SocialWidgetsButtons
    {
        /// <summary>
        /// Each id is a two-letter prefix, an underscore and a name. Share and Like reuse
        /// Facebook's fb prefix, while every other button has a prefix of its own.
        /// </summary>
        public const string Facebook = "fb_facebook";
        public const string GooglePlus = "gp_googleplus";
        public const string Twitter = "tw_twitter";
        public const string YouTube = "yt_youtube";
        public const string Tumblr = "tm_tumblr";
        public const string Share = "fb_share";
        public const string LinkedIn = "ln_linkedin";
        public const string Pocket = "pk_pocket";
        public const string Email = "em_email";
        public const string Print = "pr_print";
        public const string Like = "fb_like";
    }
}
