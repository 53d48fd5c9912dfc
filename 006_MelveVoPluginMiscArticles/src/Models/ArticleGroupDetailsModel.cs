/*
 * View model for an article group page: its name, description and SEO fields, the page of article
 * overviews with paging and sort state, and an optional breadcrumb.
 */
using System.Collections.Generic;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.Articles.Models
{
    public record ArticleGroupDetailsModel : BaseNopModel
    {
        public ArticleGroupDetailsModel()
        {
            PagingFilteringContext = new ArticlePagingFilteringModel();
            Articles = new List<ArticleOverviewModel>();
            Breadcrumb = new ArticleBreadCrumbModel();
        }

        /// <summary>
        /// Declared here because the model derives from BaseNopModel, which unlike the entity base
        /// has no Id.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        public string MetaKeywords { get; set; }
        public string MetaDescription { get; set; }
        public string MetaTitle { get; set; }
        public string SeName { get; set; }

        public ArticlePagingFilteringModel PagingFilteringContext { get; set; }

        public IList<ArticleOverviewModel> Articles { get; set; }

        public bool DisplayBreadcrumb { get; set; }
        public ArticleBreadCrumbModel Breadcrumb { get; set; }
    }
}
