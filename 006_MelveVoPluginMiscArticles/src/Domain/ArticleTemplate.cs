using Nop.Core;

namespace MelveVo.Plugin.Misc.Articles.Domain
{
    public class ArticleTemplate : BaseEntity
    {
        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// ViewPath
        /// </summary>
        public string ViewPath { get; set; }
        /// <summary>
        /// DisplayOrder
        /// </summary>
        public int DisplayOrder { get; set; }
    }
}
