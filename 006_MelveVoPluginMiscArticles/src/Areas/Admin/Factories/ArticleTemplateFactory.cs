/*
 * Builds the admin grid models for article templates. PrepareTemplatesModel only sets the default
 * page size on the page model's nested search model. PrepareArticleTemplateListModel loads every
 * template, cuts out the requested page and maps each item to ArticleTemplateModel for the grid.
 * ArticleTemplateController calls the first when rendering the page and the second for the grid's
 * POST data request.
 */
using MelveVo.Plugin.Misc.Articles.Domain;
using MelveVo.Plugin.Misc.Articles.Models.Admin;
using MelveVo.Plugin.Misc.Articles.Services;
using Nop.Core;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using System;
using System.Linq;
using Nop.Web.Framework.Models.Extensions;

namespace MelveVo.Plugin.Misc.Articles.Areas.Admin.Factories
{
    public class ArticleTemplateFactory : IArticleTemplateFactory
    {
        #region Fields

        private readonly IArticleTemplateService                        _articleTemplateService;

        #endregion
        #region Ctor

        public ArticleTemplateFactory(  IArticleTemplateService         articleTemplateService)
        {
            _articleTemplateService                     = articleTemplateService;
        }

        #endregion

        #region Methods        


        /// <summary>
        /// Prepare Templates list model
        /// </summary>
        /// <param name="templatesModel">TemplatesModel</param>
        /// <returns>Returns TemplatesModel</returns>
        public virtual TemplatesModel PrepareTemplatesModel(TemplatesModel templatesModel)
        {
            // A null model throws here instead of failing later inside SetGridPageSize.
            if (templatesModel == null)
                throw new ArgumentNullException(nameof(templatesModel));

            // Sets the page size on the nested search model so the grid opens with the configured
            // number of rows.
            templatesModel.TemplatesArticle.SetGridPageSize();

            return templatesModel;
        }

        /// <summary>
        /// Prepare ArticleTemplate list model
        /// </summary>
        /// <param name="searchModel">ArticleTemplateSearchModel</param>
        /// <returns>Returns ArticleTemplateListModel</returns>
        public virtual ArticleTemplateListModel PrepareArticleTemplateListModel(ArticleTemplateSearchModel searchModel)
        {
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            // The full list is fetched and then paged in memory using the search model's Page and
            // PageSize; with page 2 and size 15, for example, items 16 to 30 are kept.
            var ArticleTemplates                = _articleTemplateService.GetAllArticleTemplates().ToPagedList(searchModel);
            var model = new ArticleTemplateListModel().PrepareToGrid(searchModel, ArticleTemplates, () =>
            {
                // PrepareToGrid invokes this lambda to fill the grid rows, mapping only the
                // entities on the current page.
                return ArticleTemplates.Select(x => x.ToModel<ArticleTemplateModel>());
            });

            return model;
        }

        #endregion
    }
}
