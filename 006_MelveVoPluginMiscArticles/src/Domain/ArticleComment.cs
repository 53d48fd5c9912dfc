using System;
using Nop.Core;

namespace MelveVo.Plugin.Misc.Articles.Domain
{
    public class ArticleComment : BaseEntity
    {
        /// <summary>
        /// CommentText
        /// </summary>
        public string CommentText { get; set; }
        /// <summary>
        /// ArticleId
        /// </summary>
        public int ArticleId { get; set; }
        /// <summary>
        /// CustomerId
        /// </summary>
        public int CustomerId { get; set; }
        /// <summary>
        /// CreatedOnUtc
        /// </summary>
        public DateTime CreatedOnUtc { get; set; }

        /// <summary>
        /// Gets the Article
        /// </summary>
        public virtual Article Article { get; set; }
    }
}
