/*
 * Serves article listings for the storefront: products related to an article, articles within an
 * article group, articles flagged for the home page, and the article group navigation. Each method
 * first turns the current customer's active role IDs into a comma-separated string, which is sent
 * to the database, and in the cached methods it is also part of the cache key, so customers with
 * different role sets get separate entries. When the data provider is not the SQL Server one, the
 * two paged methods and the related-product method return a repository-based result before any
 * stored procedure runs. Otherwise each method builds its parameters through the data provider and
 * calls stored procedures or SQL functions, and the two paged listings and the navigation keep
 * their results in the static cache. When _showDebugInfo is set, each method logs the time elapsed
 * since it was entered.
 */
using MelveVo.Plugin.Misc.Articles.Domain;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Data;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Stores;
using Nop.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace MelveVo.Plugin.Misc.Articles.Services
{
    /// <summary>
    /// Represents a article service
    /// </summary>
    public partial class ArticleService : IArticleService
    {
        #region Methods

        /// <summary>
        /// Gets the related products by article ID
        /// </summary>
        /// <param name="articleId">Article ID</param>
        /// <param name="showHidden">A value indicating whether to show unpublished products</param>
        /// <returns>Products</returns>
        public virtual IList<Product> GetRelatedProductsByArticleId(int articleId, bool showHidden = false)
        {
            // An ID of zero returns an empty list at once, so no role lookup, parameter building
            // or database call happens.
            if (articleId == 0)
            {
                return new List<Product>();
            }

            DateTime dt1 = DateTime.Now;
            // Only active roles are kept, so inactive roles the customer still holds play no part
            // in the query.
            var customerRolesList = _workContext.CurrentCustomer.CustomerRoles
                .Where(cr => cr.Active)
                .Select(cr => cr.Id)
                .ToList();

            // Joins the role IDs with commas and no trailing separator: roles 3 and 7 give "3,7",
            // and a single role 5 gives "5".
            string commaSeparatedAllowedCustomerRoleIds = "";
            for (int i = 0; i < customerRolesList.Count; i++)
            {
                commaSeparatedAllowedCustomerRoleIds += customerRolesList[i].ToString();
                if (i != customerRolesList.Count - 1)
                {
                    commaSeparatedAllowedCustomerRoleIds += ",";
                }
            }

            // Providers other than the SQL Server one return here through the repository-based
            // lookup, so the parameters and stored procedure below run only on SQL Server.
            if (!(_dataProvider is Nop.Data.DataProviders.MsSqlNopDataProvider))
                return RelatedProductsFromRepositories(articleId);

            var pArticleId = _dataProvider.GetParameter();

            pArticleId.ParameterName = "ArticleId";
            pArticleId.Value = articleId;
            pArticleId.DbType = DbType.Int32;

            var pPageSize = _dataProvider.GetParameter();
            pPageSize.ParameterName = "PageSize";
            // The page size comes from the plugin settings, not from an argument, so every caller
            // gets the same limit.
            pPageSize.Value = _articlesSettings.ArticlePageProductsPerPage;
            pPageSize.DbType = DbType.Int32;

            var pAllowedCustomerRoleIds = _dataProvider.GetParameter();
            pAllowedCustomerRoleIds.ParameterName = "AllowedCustomerRoleIds";
            pAllowedCustomerRoleIds.Value = commaSeparatedAllowedCustomerRoleIds;
            pAllowedCustomerRoleIds.DbType = DbType.String;

            var pStoreId = _dataProvider.GetParameter();
            pStoreId.ParameterName = "StoreId";
            // The store ID is read from the current store context when the method is called.
            pStoreId.Value = _storeContext.CurrentStore.Id;
            pStoreId.DbType = DbType.Int32;


            //invoke stored procedure
            var products = _dbContext.EntityFromSql<Product>("ArticleProductLoadAllPaged",
                pArticleId, pAllowedCustomerRoleIds, pPageSize, pStoreId).ToList();


            // Timing starts at method entry, so the logged span covers the role lookup, the
            // parameter building and the query together.
            if (_showDebugInfo)
            {
                DateTime dt2 = DateTime.Now;
                TimeSpan dt = dt2 - dt1;
                LogMessage(string.Format("SQL query execution time (ms): {0}; articleId:{1}; totalRecords{2}",
                    dt.ToString(), articleId, products.Count()));

            }

            // The product list is not cached here, so each call runs the stored procedure again.
            return products;
        }

        /// <summary>
        /// Gets all articles marked to show on main page
        /// </summary>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <param name="orderBy">Order by</param>
        /// <returns>Articles</returns>
        public virtual IPagedList<Article> GetAllArticleRead(
            int articleGroupId = 0,
            int pageIndex = 0,
            int pageSize = int.MaxValue - 1,
            ArticleSortingEnum orderBy = ArticleSortingEnum.Default)
        {
            // totalRecords is filled from its own cache entry further down and handed to the paged
            // list.
            int totalRecords = 0;
            DateTime dt1 = DateTime.Now;
            while (true)
            {
                IList<Article> articles = null;
                var customerRolesList = _workContext.CurrentCustomer.CustomerRoles
                    .Where(cr => cr.Active)
                    .Select(cr => cr.Id)
                    .ToList(); ;

                // The same comma join as elsewhere; for example, active roles 2, 4 and 9 produce
                // "2,4,9".
                string commaSeparatedAllowedCustomerRoleIds = "";
                for (int i = 0; i < customerRolesList.Count; i++)
                {
                    commaSeparatedAllowedCustomerRoleIds += customerRolesList[i];
                    if (i != customerRolesList.Count - 1)
                    {
                        commaSeparatedAllowedCustomerRoleIds += ",";
                    }
                }

#pragma warning disable 219
                // The format placeholders take group, store, page index, page size, sort order and
                // role string in that order, so each distinct combination caches its own page of
                // results.
                string key = string.Format(
                    ArticlesByArticleGroupIdKey,
                    articleGroupId,
                    _storeContext.CurrentStore.Id,
                    pageIndex,
                    pageSize,
                    orderBy,
                    commaSeparatedAllowedCustomerRoleIds);

                // Non-SQL Server providers return the repository-based result from here, which
                // bypasses both cache entries used below.
                if (!(_dataProvider is Nop.Data.DataProviders.MsSqlNopDataProvider))
                    return ArticleReadFromRepositories(articleGroupId, pageIndex, pageSize, orderBy);

                // On a cache miss the lambda builds six parameters and runs the paged stored
                // procedure, and the list is cached with a cache time of 60; a hit skips the
                // database entirely.
                articles = _staticCacheManager.Get(key, () =>
                {
                    //prepare the SQL parameters
                    var pArticleGroupId = _dataProvider.GetParameter();
                    pArticleGroupId.ParameterName = "ArticleGroupId";
                    pArticleGroupId.Value = articleGroupId;
                    pArticleGroupId.DbType = DbType.Int32;

                    var pPageIndex = _dataProvider.GetParameter();
                    pPageIndex.ParameterName = "PageIndex";
                    pPageIndex.Value = pageIndex;
                    pPageIndex.DbType = DbType.Int32;

                    var pPageSize = _dataProvider.GetParameter();
                    pPageSize.ParameterName = "PageSize";
                    pPageSize.Value = pageSize;
                    pPageSize.DbType = DbType.Int32;

                    var pOrderBy = _dataProvider.GetParameter();
                    pOrderBy.ParameterName = "OrderBy";
                    // The sort enum is sent as its integer value, so renumbering
                    // ArticleSortingEnum changes what the procedure receives.
                    pOrderBy.Value = (int)orderBy;
                    pOrderBy.DbType = DbType.Int32;

                    var pStoreId = _dataProvider.GetParameter();
                    pStoreId.ParameterName = "StoreId";
                    pStoreId.Value = _storeContext.CurrentStore.Id;
                    pStoreId.DbType = DbType.Int32;

                    var pAllowedCustomerRoleIds = _dataProvider.GetParameter();
                    pAllowedCustomerRoleIds.ParameterName = "AllowedCustomerRoleIds";
                    pAllowedCustomerRoleIds.Value = commaSeparatedAllowedCustomerRoleIds;
                    // Role IDs travel as one string parameter rather than a list.
                    pAllowedCustomerRoleIds.DbType = DbType.String;


                    return _articleObjectContext.ExecuteStoredProcedureList<Article>(
                        "Nop_ArticleReadLoadAllPaged",
                        pArticleGroupId,
                        pStoreId,
                        pAllowedCustomerRoleIds,
                        pPageIndex,
                        pPageSize,
                        pOrderBy
                        ).ToList();

                }, 60);
#pragma warning restore 219

                // The total uses a second key built from the same parts, but the count function is
                // passed only the group ID, so every page, size and sort for one group computes
                // the same total and caches it under a separate key.
                key = string.Format(ArticlesByArticleGroupIdTotalKey,
                    articleGroupId,
                    _storeContext.CurrentStore.Id,
                    pageIndex,
                    pageSize,
                    orderBy,
                    commaSeparatedAllowedCustomerRoleIds);
                totalRecords = _staticCacheManager.Get(key, () =>
                {
                    return _articleObjectContext.ExecuteFunction<int>("Nop_ArticleReadLoadAllTotalRecords",
                        articleGroupId);
                }, 60);

                // On a cache hit the logged span measures the cache lookup rather than a query.
                if (_showDebugInfo)
                {
                    DateTime dt2 = DateTime.Now;
                    TimeSpan dt = dt2 - dt1;
                    LogMessage(string.Format("SQL query execution time (ms): {0}; articleGroupId:{1}; totalRecords{2}",
                        dt.ToString(), articleGroupId, articles.Count()));
                }


                // The list holds only the rows for the requested page, while totalRecords supplies
                // the count across all pages.
                return new PagedList<Article>(articles, pageIndex, pageSize, totalRecords);
            }

        }

        /// <summary>
        /// Gets all articles marked to show on main page
        /// </summary>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <param name="orderBy">Order by</param>
        /// <returns>Articles</returns>
        public virtual IPagedList<Article> GetAllArticlesDisplayedOnHomePage(
            int pageIndex = 0,
            int pageSize = int.MaxValue - 1,
            ArticleSortingEnum orderBy = ArticleSortingEnum.Default)
        {
            int totalRecords = 0;

            DateTime dt1 = DateTime.Now;
            while (true)
            {
                IList<Article> articles = null;
                var customerRolesList = _workContext.CurrentCustomer.CustomerRoles
                    .Where(cr => cr.Active)
                    .Select(cr => cr.Id)
                    .ToList(); ;

                // Builds the role string in the same way, joining active role IDs with commas and
                // no trailing comma.
                string commaSeparatedAllowedCustomerRoleIds = "";
                for (int i = 0; i < customerRolesList.Count; i++)
                {
                    commaSeparatedAllowedCustomerRoleIds += customerRolesList[i].ToString();
                    if (i != customerRolesList.Count - 1)
                    {
                        commaSeparatedAllowedCustomerRoleIds += ",";
                    }
                }

#pragma warning disable 219
                // Unlike the group listing, the key has no group part: store, page index, page
                // size, sort order and role string select the entry.
                string key = string.Format(ArticlesHomepageKey,
                    _storeContext.CurrentStore.Id,
                    pageIndex,
                    pageSize,
                    orderBy,
                    commaSeparatedAllowedCustomerRoleIds);

                // Non-SQL Server providers get the repository-based home page list and skip the
                // cache.
                if (!(_dataProvider is Nop.Data.DataProviders.MsSqlNopDataProvider))
                    return HomePageArticlesFromRepositories(pageIndex, pageSize, orderBy);

                // On a miss five parameters are built, with no group ID, and the home page
                // procedure's page is cached with a cache time of 60.
                articles = _staticCacheManager.Get(key, () =>
                {
                    //prepare the SQL parameters
                    var pStoreId = _dataProvider.GetParameter();
                    pStoreId.ParameterName = "StoreId";
                    pStoreId.Value = _storeContext.CurrentStore.Id;
                    pStoreId.DbType = DbType.Int32;

                    var pPageIndex = _dataProvider.GetParameter();
                    pPageIndex.ParameterName = "PageIndex";
                    pPageIndex.Value = pageIndex;
                    pPageIndex.DbType = DbType.Int32;

                    var pPageSize = _dataProvider.GetParameter();
                    pPageSize.ParameterName = "PageSize";
                    pPageSize.Value = pageSize;
                    pPageSize.DbType = DbType.Int32;

                    var pOrderBy = _dataProvider.GetParameter();
                    pOrderBy.ParameterName = "OrderBy";
                    pOrderBy.Value = (int)orderBy;
                    pOrderBy.DbType = DbType.Int32;

                    var pAllowedCustomerRoleIds = _dataProvider.GetParameter();
                    pAllowedCustomerRoleIds.ParameterName = "AllowedCustomerRoleIds";
                    pAllowedCustomerRoleIds.Value = commaSeparatedAllowedCustomerRoleIds;
                    pAllowedCustomerRoleIds.DbType = DbType.String;



                    return _articleObjectContext.ExecuteStoredProcedureList<Article>(
                        "Nop_ArticleDisplayedOnHomePageLoadAllPaged",
                        pStoreId,
                        pAllowedCustomerRoleIds,
                        pPageIndex,
                        pPageSize,
                        pOrderBy
                        ).ToList();

                }, 60);
#pragma warning restore 219

                // The total gets its own key with the same parts as the list key.
                key = string.Format(ArticlesHomepageTotalKey,
                    _storeContext.CurrentStore.Id,
                    pageIndex,
                    pageSize,
                    orderBy,
                    commaSeparatedAllowedCustomerRoleIds);
                // The count function receives the store ID only, so roles, paging and sort order
                // change the cache key but not the number computed.
                totalRecords = _staticCacheManager.Get(key, () =>
                {
                    return _articleObjectContext.ExecuteFunction<int>("Nop_ArticleDisplayedOnHomePageLoadAllTotalRecords", _storeContext.CurrentStore.Id);
                }, 60);

                // Unlike the group listing, this log reports both the page's row count and the
                // total.
                if (_showDebugInfo)
                {
                    DateTime dt2 = DateTime.Now;
                    TimeSpan dt = dt2 - dt1;
                    LogMessage(string.Format("SQL query execution time (ms): {0}; articles:{1}; totalRecords{2}",
                        dt.ToString(), articles.Count(), totalRecords));
                }


                // Wraps the page returned by the procedure together with the separately cached
                // total.
                return new PagedList<Article>(articles, pageIndex, pageSize, totalRecords);
            }

        }

        /// <summary>
        /// Gets the article group navigation
        /// </summary>
        /// <returns>Article group navigation</returns>
        public virtual IList<ArticleGroupNavigation> GetArticleGroupNavigation()
        {
            DateTime dt1 = DateTime.Now;
            // Only active roles are collected, as in the other listings.
            var customerRolesList = _workContext.CurrentCustomer.CustomerRoles
                .Where(cr => cr.Active)
                .Select(cr => cr.Id)
                .ToList();

            // For roles 3 and 7 this gives "3,7", the same string that is passed to
            // GetArticleNavigation below.
            string commaSeparatedAllowedCustomerRoleIds = "";
            for (int i = 0; i < customerRolesList.Count; i++)
            {
                commaSeparatedAllowedCustomerRoleIds += customerRolesList[i].ToString();
                if (i != customerRolesList.Count - 1)
                {
                    commaSeparatedAllowedCustomerRoleIds += ",";
                }
            }

#pragma warning disable 219
            // The key parts are store, working language and role string, so switching language
            // yields a separately cached navigation.
            string key = string.Format(ArticleGroupNavigationKey,
                _storeContext.CurrentStore.Id,
                _workContext.WorkingLanguage.Id,
                commaSeparatedAllowedCustomerRoleIds);

            // This cache call passes no cache time, so the cache manager's default lifetime
            // applies; on a miss GetArticleNavigation builds the list from the same role string
            // used in the key.
            var rez = _staticCacheManager.Get(key, () => GetArticleNavigation(commaSeparatedAllowedCustomerRoleIds));
#pragma warning restore 219

            // The log records store, language, role string and item count, so the cache entry that
            // served the request can be identified.
            if (_showDebugInfo)
            {
                DateTime dt2 = DateTime.Now;
                TimeSpan dt = dt2 - dt1;
                LogMessage(string.Format("SQL query execution time for ArticleGroupNavigationLoadAll (ms): {0}; storeContext.CurrentStore.Id:{1}; workContext.WorkingLanguage:{2}; commaSeparatedAllowedCustomerRoleIds:{3}, Count:{4}",
                    dt.ToString(), _storeContext.CurrentStore.Id, _workContext.WorkingLanguage.Id, commaSeparatedAllowedCustomerRoleIds, rez.Count()));
            }


            // The navigation list is returned as the cache provided it.
            return rez;
        }

        #endregion

    }
}
