/*
 * Admin filter for the article list: a store chosen from AvailableStores, and title text. The
 * store label reuses a core order-list resource key.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.Articles.Models.Admin
{
    public record ArticleListModel : BaseNopModel
    {
        public ArticleListModel()
        {
            AvailableStores = new List<SelectListItem>();

        }
        [NopResourceDisplayName("Admin.Orders.List.Store")]
        public int SearchStoreId { get; set; }

        public IList<SelectListItem> AvailableStores { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.List.SearchArticleTitle")]
        public string SearchArticleTitle { get; set; }

    }
}
