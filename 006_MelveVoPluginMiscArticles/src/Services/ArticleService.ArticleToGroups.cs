using System;
using System.Collections.Generic;
using System.Linq;
using MelveVo.Plugin.Misc.Articles.Domain;
using MelveVo.Plugin.Misc.Articles.Services;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Data;
using Nop.Services.Events;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Misc.Articles.Services
{
    /// <summary>
    /// article service
    /// </summary>
    public partial class ArticleService : IArticleService
    {
        #region methods

        /// <summary>
        /// Gets a article to product group by article identifier
        /// </summary>
        /// <param name="articleId">The article identifier</param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <param name="showHidden">A value indicating whether to show hidden records</param>
        /// <returns>Article to product collection</returns>
        public virtual IPagedList<ArticleToGroup> GetArticleToGroupByArticleId(int articleId = 0,
            int pageIndex = 0, int pageSize = int.MaxValue - 1, bool showHidden = false)
        {
            if (articleId == 0)
                return new PagedList<ArticleToGroup>(new List<ArticleToGroup>(), pageIndex, pageSize);

            if (pageSize == int.MaxValue)
                pageSize = int.MaxValue - 1;

            var query = from ptc in _articleToGroupRepository.Table
                        join p in _articleGroupRepository.Table on ptc.GroupId equals p.Id
                        where (ptc.ArticleId == articleId) && !p.Deleted &&
                        (showHidden || p.Published)
                        orderby ptc.DisplayOrder
                        select ptc;

            var articletogroups = new PagedList<ArticleToGroup>(query, pageIndex, pageSize);
       
            return articletogroups;
        }

        /// <summary>
        /// Gets a article to product group
        /// </summary>
        /// <param name="articletogroupId">article to product group identifier</param>
        /// <returns>article to product group</returns>
        public virtual ArticleToGroup GetArticleToGroupById(int articletogroupId)
        {
            if (articletogroupId == 0)
                return null;

            return _articleToGroupRepository.GetById(articletogroupId);
        }

        /// <summary>
        /// Deletes article to product group
        /// </summary>
        /// <param name="articletogroup">article to product group</param>
        public virtual void DeleteArticleToGroup(ArticleToGroup articletogroup)
        {
            if (articletogroup == null)
                throw new ArgumentNullException(nameof(articletogroup));

            _articleToGroupRepository.Delete(articletogroup);

            _cacheManager.RemoveByPrefix(ArticlesPatternKey);

            _staticCacheManager.RemoveByPrefix(Infrastructure.Cache.ModelCacheEventConsumer.ARTICLEREAD_PATTERN_KEY);

            _eventPublisher.EntityDeleted(articletogroup);
        }

        /// <summary>
        /// Updates article to product group
        /// </summary>
        /// <param name="articletogroup">article to product group</param>
        public virtual void UpdateArticleToGroup(ArticleToGroup articletogroup)
        {
            if (articletogroup == null)
                throw new ArgumentNullException(nameof(articletogroup));

            _articleToGroupRepository.Update(articletogroup);

            _cacheManager.RemoveByPrefix(ArticlesPatternKey);

            _staticCacheManager.RemoveByPrefix(Infrastructure.Cache.ModelCacheEventConsumer.ARTICLEREAD_PATTERN_KEY);

            _eventPublisher.EntityUpdated(articletogroup);
        }

        /// <summary>
        /// Inserts article to product group
        /// </summary>
        /// <param name="articletogroup">article to product group</param>
        public virtual void InsertArticleToGroup(ArticleToGroup articletogroup)
        {
            if (articletogroup == null)
                throw new ArgumentNullException(nameof(articletogroup));

            _articleToGroupRepository.Insert(articletogroup);

            _cacheManager.RemoveByPrefix(ArticlesPatternKey);

            _staticCacheManager.RemoveByPrefix(Infrastructure.Cache.ModelCacheEventConsumer.ARTICLEREAD_PATTERN_KEY);

            _eventPublisher.EntityInserted(articletogroup);
        }

        #endregion
    }
}
