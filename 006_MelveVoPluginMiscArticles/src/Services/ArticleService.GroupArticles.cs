/*
 * Reads article-to-group links and single article groups for the article service. The paged lookup
 * joins links to articles and keeps links for one group whose article is not deleted. Unless
 * hidden items are requested, the article must also be published and available in the current
 * store. The result is ordered by display order and then paged. The single-group lookup reads
 * through the cache manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Data;
using Nop.Core.Domain;
using MelveVo.Plugin.Misc.Articles.Domain;
using MelveVo.Plugin.Misc.Articles.Core;

namespace MelveVo.Plugin.Misc.Articles.Services
{
    public partial class ArticleService : IArticleService
    {
        #region Methods

        public virtual IPagedList<ArticleToGroup> GetArticleToGroupsByArticleGroupId(int articlegroupId,
            int pageIndex, int pageSize, bool showHidden = false)
        {
            // Id zero returns an empty page without querying.
            if (articlegroupId == 0)
                return new PagedList<ArticleToGroup>(new List<ArticleToGroup>(), pageIndex, pageSize);

            if (pageSize == int.MaxValue)
                pageSize--;
            var query = from c in _articleToGroupRepository.Table
                        join p in _articleRepository.Table on c.ArticleId equals p.Id
                        where c.GroupId == articlegroupId &&
                              !p.Deleted &&
                              (showHidden || p.Published)
                        orderby c.DisplayOrder
                        select c;

            if (!showHidden)
            {
                //Limit to stores (filter out records that don't apply to the current store)
                var storeId = _storeContext.CurrentStore.Id;
                var storeMap = _storeMappingService.GetALLStoreMappingEntityIds("Article", storeId);
                // Articles not limited to stores pass; limited ones pass only when their id is
                // mapped to the current store.
                query = from pp in query
                        join p in _articleRepository.Table on pp.ArticleId equals p.Id
                        where !p.LimitedToStores || storeMap.Contains(p.Id)
                        select pp;

                // The second join can repeat links, so duplicates are dropped and the order is
                // applied again.
                query = query.Distinct();
                query = query.OrderBy(pr => pr.DisplayOrder);
            }

            return new PagedList<ArticleToGroup>(query, pageIndex, pageSize);
        }

        public virtual ArticleGroup GetArticleGroupById(int articlegroupId)
        {
            if (articlegroupId == 0)
                return null;

            // Each group id gets its own cache entry.
            string key = string.Format(ArticleGroupByIdKey, articlegroupId);
            return _cacheManager.Get(key, () => _articleGroupRepository.GetById(articlegroupId));
        }

        #endregion
    }
}
