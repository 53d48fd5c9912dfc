using System;
using System.Collections.Generic;
using Nop.Core;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Stores;

namespace MelveVo.Plugin.Misc.Articles.Domain
{
    public class Article : BaseEntity, ILocalizedEntity, ISlugSupported, IStoreMappingSupported, IAclSupported
    {
        private ICollection<ArticleProduct> _articleProductRecords;
        private ICollection<ArticleCategory> _articleCategoryRecords;
        private ICollection<ArticleManufacturer> _articleManufacturerRecords;
        private ICollection<ArticleToGroup> _articleToGroupRecords;
        private ICollection<ArticleComment> _articleCommentRecords;

        /// <summary>
        /// IncludeInSitemap
        /// </summary>
        public bool IncludeInSitemap { get; set; }
        /// <summary>
        /// Title
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// Author
        /// </summary>
        public string Author { get; set; }
        /// <summary>
        /// ArticleTemplateId
        /// </summary>
        public int ArticleTemplateId { get; set; }
        /// <summary>
        /// Body
        /// </summary>
        public string Body { get; set; }
        /// <summary>
        /// PictureId
        /// </summary>
        public int PictureId { get; set; }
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
        /// Published
        /// </summary>
        public bool Published { get; set; }
        /// <summary>
        /// Deleted
        /// </summary>
        public bool Deleted { get; set; }
        /// <summary>
        /// LimitedToStores
        /// </summary>
        public bool LimitedToStores { get; set; }
        /// <summary>
        /// SubjectToAcl
        /// </summary>
        public bool SubjectToAcl { get; set; }
        /// <summary>
        /// CreatedOnUtc
        /// </summary>
        public DateTime CreatedOnUtc { get; set; }
        /// <summary>
        /// UpdatedOnUtc
        /// </summary>
        public DateTime UpdatedOnUtc { get; set; }
        /// <summary>
        /// DateUtc
        /// </summary>
        public DateTime DateUtc { get; set; }
        /// <summary>
        /// AllowComments
        /// </summary>
        public bool AllowComments { get; set; }
        /// <summary>
        /// CommentCount
        /// </summary>
        public int CommentCount { get; set; }
        /// <summary>
        /// Tags
        /// </summary>
        public string Tags { get; set; }
        /// <summary>
        /// ShowOnHomePage
        /// </summary>
        public bool ShowOnHomePage { get; set; }

        /// <summary>
        /// Gets the collection of ArticleProduct
        /// </summary>
        public virtual ICollection<ArticleProduct> ArticleProductRecords
        {
            get => _articleProductRecords ?? (_articleProductRecords = new List<ArticleProduct>());
            protected set => _articleProductRecords = value;
        }
        /// <summary>
        /// Gets the collection of ArticleCategory
        /// </summary>
        public virtual ICollection<ArticleCategory> ArticleCategoryRecords
        {
            get => _articleCategoryRecords ?? (_articleCategoryRecords = new List<ArticleCategory>());
            protected set => _articleCategoryRecords = value;
        }
        /// <summary>
        /// Gets the collection of ArticleManufacturer
        /// </summary>
        public virtual ICollection<ArticleManufacturer> ArticleManufacturerRecords
        {
            get => _articleManufacturerRecords ?? (_articleManufacturerRecords = new List<ArticleManufacturer>());
            protected set => _articleManufacturerRecords = value;
        }
        /// <summary>
        /// Gets the collection of ArticleToGroup
        /// </summary>
        public virtual ICollection<ArticleToGroup> ArticleToGroupRecords
        {
            get => _articleToGroupRecords ?? (_articleToGroupRecords = new List<ArticleToGroup>());
            protected set => _articleToGroupRecords = value;
        }
        /// <summary>
        /// Gets the collection of ArticleComment
        /// </summary>
        public virtual ICollection<ArticleComment> ArticleCommentRecords
        {
            get => _articleCommentRecords ?? (_articleCommentRecords = new List<ArticleComment>());
            protected set => _articleCommentRecords = value;
        }
    }
}
