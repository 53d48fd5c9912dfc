/*
 * Recursive node of the group tree: each node lists its children in SubArticleGroups, always
 * created empty. NumberOfArticles is nullable, so a missing count differs from zero.
 */
using System.Collections.Generic;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.Articles.Models
{
    public record ArticleGroupSimpleModel : BaseNopEntityModel
    {
        public ArticleGroupSimpleModel()
        {
            SubArticleGroups = new List<ArticleGroupSimpleModel>();
        }

        public string Name { get; set; }
        public int ParentGroupId { get; set; }

        public string SeName { get; set; }
        public int? NumberOfArticles { get; set; }

        public bool IsGroup { get; set; }

        public List<ArticleGroupSimpleModel> SubArticleGroups { get; set; }
    }
}
