/*
 * Paging and sorting state for article lists; page size and number come from BasePageableModel.
 * OrderBy holds the sort value chosen from AvailableSortOptions, and Tag carries a tag name
 * alongside.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.UI.Paging;

namespace MelveVo.Plugin.Misc.Articles.Models
{
    public record ArticlePagingFilteringModel : BasePageableModel
    {
        public ArticlePagingFilteringModel()
        {
            AvailableSortOptions = new List<SelectListItem>();
        }

        public bool AllowAjaxPager { get; set; }
        public bool AllowArticleSorting { get; set; }

        public IList<SelectListItem> AvailableSortOptions { get; set; }

        [NopResourceDisplayName("MelveVo.Plugin.Misc.Articles.ArticleRead.OrderBy")]
        public int OrderBy { get; set; }

        public string Tag { get; set; }
    }
}
