using MelveVo.Plugin.Misc.Articles.Models;
using MelveVo.Plugin.Misc.Articles.Domain;
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.Articles.Factories
{
    public interface IArticleModelFactory
    {
        /// <summary>
        /// Prepare the Article Template View Path
        /// </summary>
        /// <param name="article">Article</param>
        /// <returns>Template's view path</returns>
        string PrepareArticleTemplateViewPath(Article article);



        /// <summary>
        /// Prepare article overview (for category, supplier and etc pages)
        /// </summary>
        /// <param name="articles">Articles</param>
        /// <param name="preparePictureModel">Whether to prepare the picture model</param>
        /// <param name="productThumbPictureSize">Picture size; pass null to use the default size (for current picture service)</param>
        /// <param name="descriptionCharSize">Description character size used when prepare the article overview description</param>
        /// <returns>Article overview models</returns>
        IEnumerable<ArticleOverviewModel> PrepareArticleOverviewModels(IEnumerable<Article> articles,
            bool preparePictureModel = true, int? productThumbPictureSize = null, int? descriptionCharSize = null);

        /// <summary>
        /// Prepare the Article group details model
        /// </summary>
        /// <param name="articlegroup">Article group</param>
        /// <param name="command">Model with paging, sorting, filtering params</param>
        /// <returns>Article group details model</returns>
        ArticleGroupDetailsModel PrepareArticleGroupDetailsModel(ArticleGroup articlegroup, ArticlePagingFilteringModel command);
        /// <summary>
        /// Prepare the Article details model
        /// </summary>
        /// <param name="model">Article details model</param>
        /// <param name="article">Article</param>
        /// <param name="prepareComments">prepare Comments</param>
        void PrepareArticleDetailsModel(ArticleDetailsModel model, Article article,bool prepareComments = false);
    }
}
