/*
 * Pairs an article template search model with a blank template for adding one; the constructor
 * creates both, so neither starts null.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.Articles.Models.Admin
{
    public partial record TemplatesModel : BaseNopModel
    {

        public TemplatesModel()
        {
            TemplatesArticle = new ArticleTemplateSearchModel();
            AddArticleTemplate = new ArticleTemplateModel();
        }
        public ArticleTemplateSearchModel TemplatesArticle { get; set; }
        public ArticleTemplateModel AddArticleTemplate { get; set; }

    }

}
