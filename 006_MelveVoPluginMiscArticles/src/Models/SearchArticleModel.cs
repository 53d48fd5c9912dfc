/*
 * Search page model: the entered criteria, a warning text and no-results flag, the matching
 * article overviews with paging, and options for the group drop-down. The short property names are
 * matched by model binding to request values of the same names, and their labels come from the
 * resource keys.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.Articles.Models
{
    public record SearchArticleModel : BaseNopModel
    {
        public SearchArticleModel()
        {
            PagingFilteringContext = new ArticlePagingFilteringModel();
            Articles = new List<ArticleOverviewModel>();
            AvailableArticleGroups = new List<SelectListItem>();
        }

        public string Warning { get; set; }
        public bool NoResults { get; set; }

        [NopResourceDisplayName("MelveVo.Plugin.Misc.Articles.Search.SearchTerm")]
        public string q { get; set; }

        [NopResourceDisplayName("MelveVo.Plugin.Misc.Articles.Search.Group")]
        public int cid { get; set; }

        [NopResourceDisplayName("MelveVo.Plugin.Misc.Articles.Search.IncludeSubGroups")]
        public bool isc { get; set; }


        [NopResourceDisplayName("MelveVo.Plugin.Misc.Articles.Search.SearchInBody")]
        public bool sid { get; set; }

        [NopResourceDisplayName("MelveVo.Plugin.Misc.Articles.Search.AdvancedSearch")]
        public bool adv { get; set; }

        /// <summary>
        /// Options for the group selector; cid holds the chosen value.
        /// </summary>
        public IList<SelectListItem> AvailableArticleGroups { get; set; }

        public ArticlePagingFilteringModel PagingFilteringContext { get; set; }
        public IList<ArticleOverviewModel> Articles { get; set; }
    }
}
