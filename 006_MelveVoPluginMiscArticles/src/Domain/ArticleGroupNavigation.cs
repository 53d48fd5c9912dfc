using Nop.Core;

namespace MelveVo.Plugin.Misc.Articles.Domain
{
    public class ArticleGroupNavigation : BaseEntity
    {
        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// ParentGroupId
        /// </summary>
        public int ParentGroupId { get; set; }

        /// <summary>
        /// NumberOfArticles
        /// </summary>
        public int NumberOfArticles { get; set; }

        /// <summary>
        /// IsGroup
        /// </summary>
        public bool IsGroup { get; set; }

        /// <summary>
        /// SeName
        /// </summary>
        public string SeName { get; set; }

        /// <summary>
        /// Level
        /// </summary>
        public int Level { get; set; }

        /// <summary>
        /// DisplayOrder
        /// </summary>
        public int DisplayOrder { get; set; }
    }
}
