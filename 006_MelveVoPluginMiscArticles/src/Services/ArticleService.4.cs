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

            var query = from ptc in _articletogroupRepository.Table
                        join p in _ArticleRepository.Table on ptc.GroupId equals p.Id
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

            return _articletogroupRepository.GetById(articletogroupId);
        }

        /// <summary>
        /// Deletes article to product group
        /// </summary>
        /// <param name="articletogroup">article to product group</param>
        public virtual void DeleteArticleToGroup(ArticleToGroup articletogroup)
        {
            if (articletogroup == null)
                throw new ArgumentNullException(nameof(articletogroup));

            _articletogroupRepository.Delete(articletogroup);

            _cacheManager.RemoveByPrefix(ARTICLE_BY_ID_KEY);

            _staticCacheManager.RemoveByPrefix(ArticlesDefaults.ArticleGroupPrefixCacheKey);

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

            _articletogroupRepository.Update(articletogroup);

            _cacheManager.RemoveByPrefix(ARTICLE_BY_ID_KEY);

            _staticCacheManager.RemoveByPrefix(ArticlesDefaults.ArticleGroupPrefixCacheKey);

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

            _articletogroupRepository.Insert(articletogroup);

            _cacheManager.RemoveByPrefix(ARTICLE_BY_ID_KEY);

            _staticCacheManager.RemoveByPrefix(ArticlesDefaults.ArticleGroupPrefixCacheKey);

            _eventPublisher.EntityInserted(articletogroup);
        }

        #endregion
    }
}
