/*
 * Renders a tag list of the most-used article tags for the current store. The tag model is cached
 * under a key formatted from ARTICLE_TAGS_MODEL_KEY with the working language id and the store id.
 * The cached model therefore does not depend on the customer. On a cache miss it takes the
 * NumberOfTags tags with the highest article counts and orders them by name for display.
 */
using MelveVo.Plugin.Misc.Articles.Helpers;
using MelveVo.Plugin.Misc.Articles.Logger;
using MelveVo.Plugin.Misc.Articles.Models;
using MelveVo.Plugin.Misc.Articles.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Web.Framework.Components;
using System.Linq;

namespace MelveVo.Plugin.Misc.Articles.Components
{
    /// <summary>
    /// Registered as "ArticleTags"; currentGroupId and currentArticleId are accepted but not used
    /// in building the list.
    /// </summary>
    [ViewComponent(Name = "ArticleTags")]
    public class ArticleTagsViewComponent : NopViewComponent
    {
        #region Fields
        private readonly IArticleService _articleService;
        private readonly IWorkContext _workContext;
        private readonly IStoreContext _storeContext;
        private readonly IStaticCacheManager _cacheManager;
        private readonly ArticlesSettings _articlesSettings;
        private readonly AllaVex _logger;
        //************************[Debug]
        private bool _debug;
        #endregion
        #region Constructor
        public ArticleTagsViewComponent(IArticleService articleService,
            IWorkContext workContext,
            IStoreContext storeContext,
            IStaticCacheManager cacheManager,
            ArticlesSettings articleSettings)
        {
            _articleService = articleService;
            _workContext = workContext;
            _storeContext = storeContext;
            _cacheManager = cacheManager;
            _articlesSettings = articleSettings;
            _debug = _articlesSettings.showDebugInfo;
            _logger = new AllaVex(_debug);
        }
        #endregion
        #region Logging
        private void LoggingMessage(string message)
        {
            if (_debug)
            {
                _logger.LogMessage(message);
            }
        }
        #endregion
        #region Invoke
        /// <summary>
        /// Returns empty content when the plugin is disabled.
        /// </summary>
        public IViewComponentResult Invoke(int currentGroupId, int currentArticleId)
        {
            if (!_articlesSettings.Enabled)
                return Content("");

            // The arguments are language id then store id, in the order the format constant
            // expects.
            string key = string.Format(Infrastructure.Cache.ModelCacheEventConsumer.ARTICLE_TAGS_MODEL_KEY, _workContext.WorkingLanguage.Id, _storeContext.CurrentStore.Id);
            var model = _cacheManager.Get(key, () =>
            {
                var tagModel = new ArticleTagListModel();
                // Picks by count first, then sorts the picked tags by name. With counts A:5, B:9,
                // C:2 and NumberOfTags 2, B and A are kept and shown as A, B. A NumberOfTags of 0
                // or less yields no tags.
                foreach (var tag in _articleService.GetAllArticleTags(_storeContext.CurrentStore.Id).OrderByDescending(x => x.ArticleCount).Take(_articlesSettings.NumberOfTags).ToList().OrderBy(x=>x.Name).ToList())
                {
                    tagModel.Tags.Add(new ArticleTagModel
                    {
                        Name = tag.Name,
                        ArticleCount = tag.ArticleCount
                    });
                }
                return tagModel;
            });
            return View(ResolveViewPathHelper.GetThemesPath("Default/ArticleTags"), model);
        }
        #endregion
    }
}
