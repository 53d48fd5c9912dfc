using Nop.Core;

namespace MelveVo.Plugin.Misc.Articles.Domain
{
    public class ArticleCategory : BaseEntity
    {
        /// <summary>
        /// ArticleId
        /// </summary>
        public int ArticleId { get; set; }
        /// <summary>
        /// CategoryId
        /// </summary>
        public int CategoryId { get; set; }
        /// <summary>
        /// DisplayOrder
        /// </summary>
        public int DisplayOrder { get; set; }

        /// <summary>
        /// Gets the Article
        /// </summary>
        public virtual Article Article { get; set; }
    }
}
