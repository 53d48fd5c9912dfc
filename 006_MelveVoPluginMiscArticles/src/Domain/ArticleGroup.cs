using System;
using System.Collections.Generic;
using Nop.Core;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Stores;

namespace MelveVo.Plugin.Misc.Articles.Domain
{
    public class ArticleGroup : BaseEntity, ILocalizedEntity, IStoreMappingSupported, ISlugSupported, IAclSupported
    {
        private ICollection<ArticleToGroup> _articletoGroup;


        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// ParentGroupId
        /// </summary>
        public int ParentGroupId { get; set; }
        /// <summary>
        /// MetaKeywords
        /// </summary>
        public string MetaKeywords { get; set; }
        /// <summary>
        /// MetaDescription
        /// </summary>
        public string MetaDescription { get; set; }
        /// <summary>
        /// MetaTitle
        /// </summary>
        public string MetaTitle { get; set; }
        /// <summary>
        /// CreatedOnUtc
        /// </summary>
        public DateTime CreatedOnUtc { get; set; }
        /// <summary>
        /// UpdatedOnUtc
        /// </summary>
        public DateTime UpdatedOnUtc { get; set; }
        /// <summary>
        /// Published
        /// </summary>
        public bool Published { get; set; }
        /// <summary>
        /// Deleted
        /// </summary>
        public bool Deleted { get; set; }
        /// <summary>
        /// DisplayOrder
        /// </summary>
        public int DisplayOrder { get; set; }
        /// <summary>
        /// LimitedToStores
        /// </summary>
        public bool LimitedToStores { get; set; }
        /// <summary>
        /// SubjectToAcl
        /// </summary>
        public bool SubjectToAcl { get; set; }

        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets the ArticleToGroup collection
        /// </summary>
        public virtual ICollection<ArticleToGroup> ArticletoGroup
        {
            get => _articletoGroup ?? (_articletoGroup = new List<ArticleToGroup>());
            protected set => _articletoGroup = value;
        }
    }
}
