/*
 * Admin search filter for the article group list, carrying only the group-name text typed into the
 * search box.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.Articles.Models.Admin
{
    public record ArticleGroupListModel : BaseNopModel
    {

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.ArticleGroup.SearchArticleGroupName")]
        public string SearchArticleGroupName { get; set; }


    }
}
