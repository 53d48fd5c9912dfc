/*
 * Covers the article-group part of the article service: lookup by name, a paged listing, and
 * insert, update and delete. Each write calls the group repository first, then clears cached
 * entries by prefix in two cache managers, and then publishes an entity event, so cached group and
 * article-read data are dropped after every change. Both reads start from the repository table and
 * drop rows flagged Deleted. Store mapping is checked in memory for the name lookup and inside the
 * query for the listing.
 */
using System;
using System.Data;
using System.Linq;
using MelveVo.Plugin.Misc.Articles.Core;
using MelveVo.Plugin.Misc.Articles.Data;
using MelveVo.Plugin.Misc.Articles.Domain;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Data;
using Nop.Services.Events;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.Articles.Services
{
    /// <summary>
    /// Article service
    /// </summary>
    public partial class ArticleService : IArticleService
    {
        /// <summary>
        /// Returns the published, not deleted group whose name matches exactly and has the lowest
        /// Id among those the store may see. It returns null for a blank name or when nothing
        /// matches.
        /// </summary>
        public virtual ArticleGroup GetArticleGroupByName(string articlegroupName, int storeId = 0)
        {
            if (String.IsNullOrWhiteSpace(articlegroupName))
                return null;

            var query = _articleGroupRepository.Table;
            query = query.Where(c => c.Published);
            query = query.Where(c => c.Name == articlegroupName);
            query = query.Where(c => !c.Deleted);

            query = query.OrderBy(c => c.Id);

            var articlegroups = query.ToList();

            // A storeId of zero or less skips the store check, so the lowest-Id match is returned
            // whatever its store mapping. Otherwise each loaded match is authorized one by one
            // after the query has run.
            if (storeId > 0)
            {
                //Store mapping
                articlegroups = articlegroups.Where(c => _storeMappingService.Authorize(c, storeId)).ToList();
            }

            var articlegroup = articlegroups.FirstOrDefault();
            return articlegroup;
        }


        /// <summary>
        /// Delete ArticleGroup
        /// </summary>
        /// <param name="articlegroup">ArticleGroup</param>
        public virtual void DeleteArticleGroup(ArticleGroup articlegroup)
        {
            if (articlegroup == null)
                throw new ArgumentNullException(nameof(articlegroup));

            // The repository call comes before the cache clears, so the clears also remove entries
            // rebuilt while the delete was running.
            _articleGroupRepository.Delete(articlegroup);

            _cacheManager.RemoveByPrefix(ArticleGroupsPatternKey);

            //clear cache
            _staticCacheManager.RemoveByPrefix(Infrastructure.Cache.ModelCacheEventConsumer.ARTICLEREAD_PATTERN_KEY);

            //event notification
            _eventPublisher.EntityDeleted(articlegroup);
        }


        /// <summary>
        /// Inserts ArticleGroup
        /// </summary>
        /// <param name="articlegroup">ArticleGroup</param>
        public virtual void InsertArticleGroup(ArticleGroup articlegroup)
        {
            if (articlegroup == null)
                throw new ArgumentNullException(nameof(articlegroup));

            _articleGroupRepository.Insert(articlegroup);

            _cacheManager.RemoveByPrefix(ArticleGroupsPatternKey);

            //clear cache
            _staticCacheManager.RemoveByPrefix(Infrastructure.Cache.ModelCacheEventConsumer.ARTICLEREAD_PATTERN_KEY);

            //event notification
            _eventPublisher.EntityInserted(articlegroup);
        }


        /// <summary>
        /// Updates the ArticleGroup
        /// </summary>
        /// <param name="articlegroup">ArticleGroup</param>
        public virtual void UpdateArticleGroup(ArticleGroup articlegroup)
        {
            if (articlegroup == null)
                throw new ArgumentNullException(nameof(articlegroup));

            _articleGroupRepository.Update(articlegroup);

            _cacheManager.RemoveByPrefix(ArticleGroupsPatternKey);

            //clear cache
            _staticCacheManager.RemoveByPrefix(Infrastructure.Cache.ModelCacheEventConsumer.ARTICLEREAD_PATTERN_KEY);

            //event notification
            _eventPublisher.EntityUpdated(articlegroup);
        }



        /// <summary>
        /// Gets all ArticleGroups
        /// </summary>
        /// <param name="groupName">Group name</param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <param name="showHidden">A value indicating whether to show hidden records</param>
        /// <returns>ArticleGroups</returns>
        public virtual IPagedList<ArticleGroup> GetAllArticleGroups(string groupName = "", int pageIndex = 0,
            int pageSize = int.MaxValue - 1, bool showHidden = false)
        {
            // Maps int.MaxValue to the default value, so both inputs give the same page size.
            if (pageSize == int.MaxValue)
                pageSize = int.MaxValue - 1;

                var query = _articleGroupRepository.Table;
                if (!showHidden)
                    query = query.Where(c => c.Published);

            // Contains gives a substring match, unlike the exact name match in
            // GetArticleGroupByName.
            if (!String.IsNullOrWhiteSpace(groupName))
                    query = query.Where(c => c.Name.Contains(groupName));
            query = query.Where(c => !c.Deleted);

                query = query.OrderBy(c => c.ParentGroupId).ThenBy(d => d.DisplayOrder);

                // Store filtering runs only when hidden records are excluded. It uses the current
                // store, because this method takes no store parameter.
                if (!showHidden)
                {
                    //Store mapping
                    var currentStoreId = _storeContext.CurrentStore.Id;

                 var storeMap = _storeMappingService.GetALLStoreMappingEntityIds("ArticleGroup", currentStoreId);

                 // Groups not limited to stores always pass. Limited groups pass only if their Id
                 // is among the mapped entity ids for the current store.
                 query = query.Where(c => !c.LimitedToStores || storeMap.Contains(c.Id));

                    // Grouping by Id keeps one row per Id. The orderby on the key replaces the
                    // earlier ParentGroupId and DisplayOrder ordering, so in this branch rows come
                    // out in Id order before the tree sort.
                    query = from c in query
                            group c by c.Id into cGroup
                            orderby cGroup.Key
                            select cGroup.FirstOrDefault();
                }

            // Every matching row is loaded here. The tree sort then runs on the full list, and
            // PagedList pages that sorted list in memory.
            var unsortedCategories = query.ToList();

                //sort categories
                var sortedCategories = unsortedCategories.SortCategoriesForTree(0, false);
            return new PagedList<ArticleGroup>(sortedCategories, pageIndex, pageSize);
        }
        
    }
}
