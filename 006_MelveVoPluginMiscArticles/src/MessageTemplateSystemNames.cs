namespace MelveVo.Plugin.Misc.Articles
{
    /// <summary>
    /// The system names of the message templates the plugin installs and sends
    /// </summary>
    public static class MessageTemplateSystemNames
    {
        /// <summary>
        /// The store owner's notification of a new article comment
        /// </summary>
        public const string ARTICLES_ARTICLECOMMENTNOTIFICATION = "Articles.ArticleCommentStoreOwnerNotification";
    }
}
