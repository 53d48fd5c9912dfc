using Nop.Core;

namespace MelveVo.Plugin.Misc.Articles.Domain
{
    public class ArticleToGroup : BaseEntity
    {
        /// <summary>
        /// ArticleId
        /// </summary>
        public int ArticleId { get; set; }
        /// <summary>
        /// GroupId
        /// </summary>
        public int GroupId { get; set; }
        /// <summary>
        /// DisplayOrder
        /// </summary>
        public int DisplayOrder { get; set; }

        /// <summary>
        /// Gets the Article
        /// </summary>
        public virtual Article Article { get; set; }
        /// <summary>
        /// Gets the ArticleGroup
        /// </summary>
        public virtual ArticleGroup ArticleGroup { get; set; }
    }
}
