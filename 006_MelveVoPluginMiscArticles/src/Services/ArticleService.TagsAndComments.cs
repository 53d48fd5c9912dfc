/*
 * Lists article groups, articles matched by tag, tag counts, comments and product-related articles
 * from the article, group, comment and article-product repositories. Group and related-article
 * queries hide unpublished or deleted rows and filter by store mapping for the current store. Tag
 * queries load the store's full article list and filter or count in memory before any paging is
 * applied. Related articles go through the cache manager under a key built from product and store,
 * and their lookup time is logged when debug info is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVo.Plugin.Misc.Articles.Core;
using MelveVo.Plugin.Misc.Articles.Domain;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Data;

namespace MelveVo.Plugin.Misc.Articles.Services
{
    public partial class ArticleService : IArticleService
    {
        #region Methods
        /// <summary>
        /// Returns non-deleted child groups of one parent, sorted by DisplayOrder; unless
        /// showHidden is set, unpublished groups and groups limited to other stores are left out.
        /// </summary>
        public virtual IList<ArticleGroup> GetAllArticleGroupsByParentArticleGroupId(int parentGroupId, bool showHidden = false)
        {
            var query = _articleGroupRepository.Table;
            if (!showHidden)
                query = query.Where(m => m.Published);

            query = query.Where(m => m.ParentGroupId == parentGroupId).Where(m => !m.Deleted);

            if (!showHidden)
            {
                var storeId = _storeContext.CurrentStore.Id;
                // A group passes the store filter if it is not limited to stores, or if its id is
                // in the mapping ids for the current store.
                var storeMap = _storeMappingService.GetALLStoreMappingEntityIds("ArticleGroup", storeId);
                query = query.Where(m => !m.LimitedToStores || storeMap.Contains(m.Id)).Distinct();
            }

            query = query.OrderBy(m => m.DisplayOrder);
            var groups = query.ToList();

            return groups;
        }
        /// <summary>
        /// Filters in memory, so the full article list is loaded and the PagedList then cuts the
        /// requested page from the matches.
        /// </summary>
        public virtual IPagedList<Article> GetAllArticlesByTag(int storeId = 0, string tag = "",
            int pageIndex = 0, int pageSize = int.MaxValue, bool showHidden = false)
        {
            tag = tag.Trim();
            var articlesAll = GetAllArticles("", 0, 0, 0, 0, int.MaxValue - 1, storeId, showHidden);
            var articles = new List<Article>();
            foreach (var article in articlesAll)
            {
                // Articles the ACL service refuses are skipped before their tags are examined.
                if (!_aclService.Authorize(article))
                {
                    continue;
                }
                // The test is a substring match on each trimmed tag, so the tag "red" also matches
                // an article tagged "shred".
                if (string.IsNullOrEmpty(article.ParseTags().FirstOrDefault(x => x.Trim().Contains(tag))))
                    continue;
                articles.Add(article);
            }

            return new PagedList<Article>(articles, pageIndex, pageSize);
        }

        /// <summary>
        /// Builds one ArticleTag per distinct name across the store's articles, where ArticleCount
        /// is the number of times that name appears.
        /// </summary>
        public virtual IList<ArticleTag> GetAllArticleTags(int storeId, bool showHidden = false)
        {
            var articleTags = new List<ArticleTag>();

            var articles = GetAllArticles("", 0, 0, 0, 0, int.MaxValue - 1, storeId, showHidden);
            foreach (var article in articles)
            {
                var tags = ArticlesExtensions.ParseTags(article);
                foreach (var tag in tags)
                {
                    // Names are compared ignoring case and the first spelling seen is kept, so
                    // "News" followed by "news" gives one tag "News" with count 2.
                    var foundArticleTag = articleTags.Find(at => at.Name.Equals(tag, StringComparison.InvariantCultureIgnoreCase));
                    if (foundArticleTag == null)
                    {
                        foundArticleTag = new ArticleTag
                        {
                            Name = tag,
                            ArticleCount = 1
                        };
                        articleTags.Add(foundArticleTag);
                    }
                    else
                        foundArticleTag.ArticleCount++;
                }
            }

            return articleTags;
        }

        public virtual IPagedList<ArticleComment> GetAllComments(int customerId, int pageIndex = 0, int pageSize = Int32.MaxValue - 1)
        {
            IQueryable<ArticleComment> query = _articleCommentRepository.Table.OrderBy(m => m.CreatedOnUtc);
            // A customerId of 0 turns off the customer filter and returns every comment.
            query = query.Where(m => customerId == 0 || m.CustomerId == customerId);

            // Newest ids come first, and paging runs over the materialized list.
            return new PagedList<ArticleComment>(query.OrderByDescending(x => x.Id).ToList(), pageIndex, pageSize);
        }

        public virtual ArticleComment GetArticleCommentById(int articleCommentId)
        {
            // An id of 0 returns null without querying the repository.
            if (articleCommentId == 0)
                return null;

            return _articleCommentRepository.GetById(articleCommentId);
        }


        /// <summary>
        /// Fetches the comments in one query and returns them in the order of the input ids: ids
        /// [5, 2, 9] with 9 not stored give [5, 2], and a repeated id gives a repeated comment.
        /// </summary>
        public virtual IList<ArticleComment> GetArticleCommentsByIds(int[] commentIds)
        {
            if (commentIds == null || commentIds.Length == 0)
                return new List<ArticleComment>();

            var query = _articleCommentRepository.Table;
            var comments = query.Where(x => commentIds.Contains(x.Id)).ToList();

            var sortedComments = new List<ArticleComment>();
            foreach (int id in commentIds)
            {
                var comment = comments.Find(x => x.Id == id);
                if (comment != null)
                    sortedComments.Add(comment);
            }
            return sortedComments;
        }

        public virtual void DeleteArticleComment(ArticleComment articleComment)
        {
            if (articleComment == null)
                throw new ArgumentNullException("articleComment");

            _articleCommentRepository.Delete(articleComment);
        }
        /// <summary>
        /// Returns published, non-deleted articles linked to a product and visible in the current
        /// store, newest DateUtc first; a productId of 0 returns an empty list.
        /// </summary>
        public virtual IList<Article> GetRelatedAriclesByProductId(int productId)
        {
            if (productId == 0)
                return new List<Article>();

            var start = DateTime.Now;

            // The key includes the store id, so each store caches its own list for the product.
            var key = string.Format(ArticlesByProductIdKey,
                productId, _storeContext.CurrentStore.Id);
            var relatedArticles = _cacheManager.Get(key, () =>
            {
                var query = from i in _articleProductRepository.Table
                            join a in _articleRepository.Table on i.ArticleId equals a.Id
                            where i.ProductId == productId && !a.Deleted
                            orderby i.DisplayOrder
                            select a;

                var showHidden = false;
                if (!showHidden)
                {
                    var storeId = _storeContext.CurrentStore.Id;
                    var storeMap = _storeMappingService.GetALLStoreMappingEntityIds("Article", storeId);
                    query = query.Where(m => !m.LimitedToStores || storeMap.Contains(m.Id)).Distinct();
                }

                // The final OrderByDescending on DateUtc decides the result order, taking
                // precedence over the DisplayOrder ordering in the join.
                return query
                .Where(m => m.Published)
                .OrderByDescending(m => m.DateUtc)
                .ToList();

            });

            if (_showDebugInfo)
            {
                // Measures the whole call, so a cache hit logs a much shorter time than a database
                // load.
                var duration = DateTime.Now - start;
                LogMessage(string.Format("ArticleProduct related by product id time: {0}: Product Id= {1}; count = {2}",
                    duration.ToString(), productId, relatedArticles.Count()));
            }

            return relatedArticles;
        }
        #endregion

    }
}
