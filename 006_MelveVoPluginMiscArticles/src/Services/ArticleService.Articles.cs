/*
 * Provides article listing, insertion and lookup for the partial article service, using the
 * repository, the two cache managers, the store mapping service and the event publisher held by
 * the class. GetAllArticles builds one LINQ query from the given filters, loads the matches and
 * pages them in memory. InsertArticle saves an article, clears cached article entries and then
 * publishes an insert event. GetArticleById reads through the cache.
 */
using System;
using System.Linq;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Data;
using Nop.Services.Events;
using MelveVo.Plugin.Misc.Articles.Core;
using MelveVo.Plugin.Misc.Articles.Domain;

/// <summary>
/// for Nop 4.2
/// </summary>
namespace MelveVo.Plugin.Misc.Articles.Services
{
    public partial class ArticleService : IArticleService
    {
        #region Methods

        /// <summary>
        /// Gets all articles
        /// </summary>
        /// <param name="articleTitle">Article title</param>
        /// <param name="productId">Product id</param>
        /// <param name="categoryId">Category id</param>
        /// <param name="manufacturerId">Manufacturer id</param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <param name="storeId">Store id</param>
        /// <param name="showHidden">A value indicating whether to show hidden records</param>
        /// <returns>Articles</returns>
        public virtual IPagedList<Article> GetAllArticles(string articleTitle = "", int productId = 0,
            int categoryId = 0, int manufacturerId = 0,
            int pageIndex = 0, int pageSize = int.MaxValue - 1,
            int storeId = 0, bool showHidden = false)
        {
            // A caller passing int.MaxValue ends up with the same page size as the default,
            // int.MaxValue - 1.
            if (pageSize == int.MaxValue)
            {
                pageSize = Int32.MaxValue - 1;
            }

            var query = _articleRepository.Table;

            // Unless showHidden is true, only published articles are kept; deleted ones are always
            // dropped below.
            if (!showHidden)
                query = query.Where(m => m.Published);
            if (!String.IsNullOrWhiteSpace(articleTitle))
            {
                // Matches articles whose title contains the text anywhere, not only exact titles.
                query = query.Where(m => m.Title.Contains(articleTitle));
            }
            query = query.Where(m => !m.Deleted);

            #region Filter products
            if (productId > 0)
            {
                // The join returns an article once for each matching mapping record. Distinct is
                // applied only in the store branch below.
                query = query.SelectMany(
                    src => src.ArticleProductRecords.Where(tc => tc.ProductId == productId),
                    (src, tc) => src);
            }

            if (categoryId > 0)
            {
                query = query.SelectMany(
                          src => src.ArticleCategoryRecords.Where(tc => tc.CategoryId == categoryId),
                          (src, tc) => src);
            }

            if (manufacturerId > 0)
            {
                query = query.SelectMany(
                     src => src.ArticleManufacturerRecords.Where(tc => tc.ManufacturerId == manufacturerId),
                        (src, tc) => src);
            }
            #endregion

            #region Filter For storeId.

            if (storeId > 0)
            {
                //Store mapping
                var storeMap = _storeMappingService.GetALLStoreMappingEntityIds("Article", storeId);
                // Articles not limited to stores always pass; limited ones pass only if their id
                // is mapped to this store.
                query = from p in query
                        where !p.LimitedToStores ||
                        (storeMap.Contains(p.Id))
                        select p;

                query = query.Distinct();
            }

            #endregion

            // Highest id first, so paging walks from the newest insert backwards.
            query = query.OrderByDescending(m => m.Id);

            // All matches are loaded before paging, so pageIndex 1 with pageSize 10 over 25
            // matches keeps rows 11 to 20 of the full list.
            var articles = new PagedList<Article>(query.ToList(), pageIndex, pageSize);
            return articles;
        }

        /// <summary>
        /// Inserts an article
        /// </summary>
        /// <param name="article">Article</param>
        public virtual void InsertArticle(Article article)
        {
            if (article == null)
                throw new ArgumentNullException("article");

            _articleRepository.Insert(article);
            //cache
            _cacheManager.RemoveByPrefix("MelveVo.Articles.");
            _staticCacheManager.RemoveByPrefix("MelveVo.Articles.");

            //event notification
            _eventPublisher.EntityInserted(article);
        }

        /// <summary>
        /// Get article by identifier
        /// </summary>
        /// <param name="articleId">article identifier</param>
        /// <returns>Article</returns>
        public virtual Article GetArticleById(int articleId)
        {
            // An id of zero returns null without touching the cache or the database.
            if (articleId == 0)
                return null;

            string key = string.Format(ArticleByIdKey, articleId);
            // On a cache miss the query runs and its result, null when no article has this id, is
            // what gets stored.
            return _cacheManager.Get(key, () => _articleRepository.Table.FirstOrDefault(m => m.Id == articleId));
        }

        #endregion
    }
}
