using Nop.Core;

namespace MelveVo.Plugin.Misc.Articles.Domain
{
    public class ArticleProduct : BaseEntity
    {
        /// <summary>
        /// ArticleId
        /// </summary>
        public int ArticleId { get; set; }
        /// <summary>
        /// ProductId
        /// </summary>
        public int ProductId { get; set; }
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
