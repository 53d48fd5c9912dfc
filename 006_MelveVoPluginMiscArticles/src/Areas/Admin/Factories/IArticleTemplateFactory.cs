/*
 * Declares the two model-preparation methods that ArticleTemplateController resolves for the
 * template list page and its grid data.
 */
using MelveVo.Plugin.Misc.Articles.Domain;
using MelveVo.Plugin.Misc.Articles.Models.Admin;

namespace MelveVo.Plugin.Misc.Articles.Areas.Admin.Factories
{
    public interface IArticleTemplateFactory
    {
        TemplatesModel PrepareTemplatesModel(                   TemplatesModel                  templatesModel);
        ArticleTemplateListModel PrepareArticleTemplateListModel(   ArticleTemplateSearchModel  searchModel);

    }
}
