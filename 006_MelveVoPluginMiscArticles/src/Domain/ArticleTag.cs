namespace MelveVo.Plugin.Misc.Articles.Domain
{
    public class ArticleTag
    {
        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// ArticleCount
        /// </summary>
        public int ArticleCount { get; set; }
    }
}
