/*
 * Builds the article-group navigation tree for the storefront and renders it for the current group
 * or article. The flat list from the article service becomes a tree of ArticleGroupSimpleModel
 * nodes, which is cached per store, language and set of active customer roles. Each request clones
 * the cached model and sets the current group, article and header option on the copy. When
 * EachRootCategoryHasPersonalTree is set, the component walks up to the current group's top-level
 * ancestor and shows only that root's subgroups. The search helpers work on the tree that
 * PrepareArticleGroupNavigationModel builds.
 */
using MelveVo.Plugin.Misc.Articles.Domain;
using MelveVo.Plugin.Misc.Articles.Factories;
using MelveVo.Plugin.Misc.Articles.Helpers;
using MelveVo.Plugin.Misc.Articles.Logger;
using MelveVo.Plugin.Misc.Articles.Models;
using MelveVo.Plugin.Misc.Articles.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Web.Framework.Components;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MelveVo.Plugin.Misc.Articles.Components
{
    /// <summary>
    /// Registered as "ArticleNavigation" and invoked with a group id and an article id; either one
    /// may be 0.
    /// </summary>
    [ViewComponent(Name = "ArticleNavigation")]
    public class ArticleNavigationViewComponent : NopViewComponent
    {
        #region Fields
        private readonly IArticleModelFactory _articleModelFactory;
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
        public ArticleNavigationViewComponent(IArticleModelFactory articleModelFactory,
            IArticleService articleService,
            IWorkContext workContext,
            IStoreContext storeContext,
            IStaticCacheManager cacheManager,
            ArticlesSettings articleSettings)
        {
            _articleModelFactory = articleModelFactory;
            _articleService = articleService;
            _workContext = workContext;
            _storeContext = storeContext;
            _cacheManager = cacheManager;
            _articlesSettings = articleSettings;
            // The debug flag is read once here, so changing showDebugInfo only affects instances
            // created afterwards.
            _debug = _articlesSettings.showDebugInfo;
            _logger = new AllaVex(_debug);
        }
        #endregion

        #region Logging
        /// <summary>
        /// All debug output goes through this check, so callers may log without testing _debug
        /// themselves.
        /// </summary>
        private void LoggingMessage(string message)
        {
            if (_debug)
            {
                _logger.LogMessage(message);
            }
        }
        #endregion

        #region prepare navigation models

        /// <summary>
        /// Locate the model of the needed parent group
        /// </summary>
        protected ArticleGroupSimpleModel LocateArticleGroupNavigationModel(IList<ArticleGroupSimpleModel> articleNavModels, int parentGroupId)
        {
            {
                // Checks the current level before recursing, so a match near the top is returned
                // without walking any subtree.
                var model = articleNavModels.FirstOrDefault(c => c.Id == parentGroupId);
                if (model != null) return model;
            }

            // Depth-first search through each node that has children; the first match found in
            // list order wins.
            foreach (var c in articleNavModels)
                if (c.SubArticleGroups.Count() > 0)
                {
                    var model = LocateArticleGroupNavigationModel(c.SubArticleGroups, parentGroupId);
                    if (model != null)
                    /** return from recursive sub function*/
                    return model;
                }
            // Null means the id exists at no depth of the given tree.
            return null;
        }
        /// <summary>
        /// Prepare the hierarchical structure of the navigation
        /// </summary>
        protected IList<ArticleGroupSimpleModel> PrepareArticleGroupNavigationModel(int rootArticleGroupId)
        {
            // Counts only the items placed in the tree, so the debug line can compare it with the
            // total the service returns.
            var i = 0;
            var models = new List<ArticleGroupSimpleModel>();
            foreach(var item in _articleService.GetArticleGroupNavigation())
            {
                var model = new ArticleGroupSimpleModel
                {
                    Id = item.Id,
                    Name = item.Name,
                    ParentGroupId = item.ParentGroupId,
                    NumberOfArticles = item.NumberOfArticles,
                    IsGroup = item.IsGroup,
                    SeName = item.SeName
                };

                // A child is attached only if its parent is already in the tree, so the service
                // must list parents before their children.
                switch (item.ParentGroupId)
                {
                    case 0:
                        //no parent group
                        models.Add(model);
                        break;
                    default:
                        //search recursive for the right parent
                        var parent = LocateArticleGroupNavigationModel(models, item.ParentGroupId);
                        // An item whose parent is not yet placed is dropped, and continue also
                        // skips i++; with 5 items and one child listed before its parent, the log
                        // reads "Prepard 4 of 5."
                        if (parent == null)
                            continue;
                        parent.SubArticleGroups.Add(model);
                        break;
                }
                i++;
            }
            // Debug only: calls the service a second time to get the total and dumps the tree to
            // three levels, with dashes marking depth.
            if (_debug)
            {
                LoggingMessage(string.Format("Prepard {0} of {1}.", i, _articleService.GetArticleGroupNavigation().Count()));
                var sb = new StringBuilder();
                foreach(var item in models)
                {
                    sb.AppendLine(string.Format("{0} {1} {2}", item.Id, item.Name, item.SubArticleGroups.Count));
                    foreach(var item2 in item.SubArticleGroups)
                    {
                        sb.AppendLine(string.Format("--{0} {1} {2}", item2.Id, item2.Name, item2.SubArticleGroups.Count));
                        foreach(var item3 in item2.SubArticleGroups)
                        {
                            sb.AppendLine(string.Format("----{0} {1} {2}", item3.Id, item3.Name, item3.SubArticleGroups.Count));
                        }
                    }
                }
                LoggingMessage(sb.ToString() ?? "");
            }
            return models;
        }
        /// <summary>
        /// Get the sub group tree for the article group
        /// </summary>
        protected List<ArticleGroupSimpleModel> GetSelectedArticleGroupNavigationModel(List<ArticleGroupSimpleModel> models, int articleGroupId)
        {
            var txt = string.Format("GetSelectedArticleGroupNavigationModel -> startgroup {0}", articleGroupId);
            
            {
                LoggingMessage(txt);
                // Group id 0 means no group is selected, so the full list is returned.
                if (articleGroupId == 0)
                    return models;
            }

            foreach (var model in models)
            {
                // A matching node yields its children, which may be an empty list.
                switch (model.Id == articleGroupId) {
                    case true:
                        LoggingMessage(string.Format("Found {0} subgroup {1}", articleGroupId, model.SubArticleGroups.Count()));
                        return model.SubArticleGroups;
                    default:
                        var subModels = GetSelectedArticleGroupNavigationModel(model.SubArticleGroups, articleGroupId);
                        // An empty result counts as not found, so the search goes on with later
                        // siblings; a matched group with no children therefore ends as an empty
                        // list.
                        if (subModels.Any())
                            return subModels;
                        break;
                }
              
            }
            return new List<ArticleGroupSimpleModel>();
        }
        #endregion
        #region Invoke
        /// <summary>
        /// Returns empty content when the plugin is disabled; otherwise renders the theme's
        /// ArticleNavigation view.
        /// </summary>
        public IViewComponentResult Invoke(int currentGroupId, int currentArticleId)
        {
            if (!_articlesSettings.Enabled)
                return Content("");
            if (_debug)
                LoggingMessage(string.Format("Load ArticleNavigation for groupId {0} and articleId {1}", currentGroupId, currentArticleId));

            ArticleGroup articleGroup = _articleService.GetArticleGroupById(currentGroupId);

            // With no valid group id, the group comes from the article's first group mapping, if
            // it has one.
            if (articleGroup == null && currentArticleId > 0)
            {
                var y = _articleService.GetArticleToGroupByArticleId(currentArticleId);
                if(y.Count>0)
                    articleGroup = y[0].ArticleGroup;
            }

            var rootCategoryId = articleGroup != null ? articleGroup.Id : 0;

            //Find user and role
            var cacheKey = string.Format("zendatra.articles.navigation.{0}-{1}-{2}", _storeContext.CurrentStore.Id, _workContext.WorkingLanguage.Id, string.Join(",", _workContext.CurrentCustomer.CustomerRoles.Where(cr => cr.Active).Select(cr => cr.Id)));
            // The key includes the ids of active roles only. The tree is built from root 0, so
            // every request with the same store, language and roles shares the same cached tree.
            var navmodel = _cacheManager.Get(cacheKey, () => new ArticleGroupNavigationModel
            {
                ArticleGroups = PrepareArticleGroupNavigationModel(0).ToList()
            });

            // The cached instance is shared, so the per-request fields are set on a clone. The
            // cast throws if the cached model does not implement ICloneable.
            var model = (ArticleGroupNavigationModel)((ICloneable)navmodel).Clone();
            model.CurrentArtcileGroupId = articleGroup != null ? articleGroup.Id : 0; ;
            model.CurrentArtcileId = currentArticleId;
            model.UseRootGroupAsAHeader = _articlesSettings.UseRootGroupAsAHeader;

            if (_articlesSettings.EachRootCategoryHasPersonalTree && rootCategoryId!=0)
            {
                var rootCategoryIdValue = 0;
                var rootGroup = _articleService.GetArticleGroupById(rootCategoryId);
                // Walks up through the parents; for group 7 with parent 3, and group 3 with parent
                // 0, the root is 3 and the view shows the children of 3.
                while (rootGroup != null && rootGroup.ParentGroupId != 0)
                    rootGroup = _articleService.GetArticleGroupById(rootGroup.ParentGroupId);
                // If a lookup returns null partway up, the root stays 0 and
                // GetSelectedArticleGroupNavigationModel returns the whole cached tree.
                if (rootGroup != null)
                    rootCategoryIdValue = rootGroup.Id;

                // Searches the cached tree's group list and assigns the resulting list to the
                // clone.
                model.ArticleGroups = GetSelectedArticleGroupNavigationModel(navmodel.ArticleGroups, rootCategoryIdValue);
            }


            return View(ResolveViewPathHelper.GetThemesPath("Default/ArticleNavigation"), model);
        }
        #endregion


    }
}
