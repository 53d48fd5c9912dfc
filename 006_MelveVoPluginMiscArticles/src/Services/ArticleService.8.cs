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
            if (articleId == 0)
            {
                return new List<Product>();
            }

            DateTime dt1 = DateTime.Now;
            var customerRolesList = w.CurrentCustomer.CustomerRoles
                .Where(cr => cr.Active)
                .Select(cr => cr.Id)
                .ToList();

            string commaSeparatedAllowedCustomerRoleIds = "";
            for (int i = 0; i < customerRolesList.Count; i++)
            {
                commaSeparatedAllowedCustomerRoleIds += customerRolesList[i].ToString();
                if (i != customerRolesList.Count - 1)
                {
                    commaSeparatedAllowedCustomerRoleIds += ",";
                }
            }

            var pArticleId = y.GetParameter();

            pArticleId.ParameterName = "ArticleId";
            pArticleId.Value = articleId;
            pArticleId.DbType = DbType.Int32;

            var pPageSize = y.GetParameter();
            pPageSize.ParameterName = "PageSize";
            pPageSize.Value = v.ArticlePageProductsPerPage;
            pPageSize.DbType = DbType.Int32;

            var pAllowedCustomerRoleIds = y.GetParameter();
            pAllowedCustomerRoleIds.ParameterName = "AllowedCustomerRoleIds";
            pAllowedCustomerRoleIds.Value = commaSeparatedAllowedCustomerRoleIds;
            pAllowedCustomerRoleIds.DbType = DbType.String;

            var pStoreId = y.GetParameter();
            pStoreId.ParameterName = "StoreId";
            pStoreId.Value = x.CurrentStore.Id;
            pStoreId.DbType = DbType.Int32;


            //invoke stored procedure
            var products = z.EntityFromSql<Product>("ArticleProductLoadAllPaged",
                pArticleId, pAllowedCustomerRoleIds, pPageSize, pStoreId).ToList();


            if (ag)
            {
                DateTime dt2 = DateTime.Now;
                TimeSpan dt = dt2 - dt1;
                Debug(string.Format("SQL query execution time (ms): {0}; articleId:{1}; totalRecords{2}",
                    dt.ToString(), articleId, products.Count()));

            }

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
            int totalRecords = 0;
            DateTime dt1 = DateTime.Now;
            while (true)
            {
                IList<Article> articles = null;
                var customerRolesList = w.CurrentCustomer.CustomerRoles
                    .Where(cr => cr.Active)
                    .Select(cr => cr.Id)
                    .ToList(); ;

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
                string key = string.Format(
                    b + "read.all-{0}-{1}-{2}-{3}-{4}-{5}",
                    articleGroupId,
                    x.CurrentStore.Id,
                    pageIndex,
                    pageSize,
                    orderBy,
                    commaSeparatedAllowedCustomerRoleIds);

                articles = t.Get(key, () =>
                {
                    //prepare the SQL parameters
                    var pArticleGroupId = y.GetParameter();
                    pArticleGroupId.ParameterName = "ArticleGroupId";
                    pArticleGroupId.Value = articleGroupId;
                    pArticleGroupId.DbType = DbType.Int32;

                    var pPageIndex = y.GetParameter();
                    pPageIndex.ParameterName = "PageIndex";
                    pPageIndex.Value = pageIndex;
                    pPageIndex.DbType = DbType.Int32;

                    var pPageSize = y.GetParameter();
                    pPageSize.ParameterName = "PageSize";
                    pPageSize.Value = pageSize;
                    pPageSize.DbType = DbType.Int32;

                    var pOrderBy = y.GetParameter();
                    pOrderBy.ParameterName = "OrderBy";
                    pOrderBy.Value = (int)orderBy;
                    pOrderBy.DbType = DbType.Int32;

                    var pStoreId = y.GetParameter();
                    pStoreId.ParameterName = "StoreId";
                    pStoreId.Value = x.CurrentStore.Id;
                    pStoreId.DbType = DbType.Int32;

                    var pAllowedCustomerRoleIds = y.GetParameter();
                    pAllowedCustomerRoleIds.ParameterName = "AllowedCustomerRoleIds";
                    pAllowedCustomerRoleIds.Value = commaSeparatedAllowedCustomerRoleIds;
                    pAllowedCustomerRoleIds.DbType = DbType.String;


                    return objectContext.ExecuteStoredProcedureList<Article>(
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

                key = string.Format("Nop.article.allread.totalrecords-{0}-{1}-{2}-{3}-{4}-{5}",
                    articleGroupId,
                    x.CurrentStore.Id,
                    pageIndex,
                    pageSize,
                    orderBy,
                    commaSeparatedAllowedCustomerRoleIds);
                totalRecords = t.Get(key, () =>
                {
                    return objectContext.ExecuteFunction<int>("Nop_ArticleReadLoadAllTotalRecords",
                        articleGroupId);
                }, 60);

                if (ag)
                {
                    DateTime dt2 = DateTime.Now;
                    TimeSpan dt = dt2 - dt1;
                    Debug(string.Format("SQL query execution time (ms): {0}; articleGroupId:{1}; totalRecords{2}",
                        dt.ToString(), articleGroupId, articles.Count()));
                }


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
                var customerRolesList = w.CurrentCustomer.CustomerRoles
                    .Where(cr => cr.Active)
                    .Select(cr => cr.Id)
                    .ToList(); ;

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
                string key = string.Format(b + "home.page.all-{0}-{1}-{2}-{3}-{4}",
                    x.CurrentStore.Id,
                    pageIndex,
                    pageSize,
                    orderBy,
                    commaSeparatedAllowedCustomerRoleIds);

                articles = t.Get(key, () =>
                {
                    //prepare the SQL parameters
                    var pStoreId = y.GetParameter();
                    pStoreId.ParameterName = "StoreId";
                    pStoreId.Value = x.CurrentStore.Id;
                    pStoreId.DbType = DbType.Int32;

                    var pPageIndex = y.GetParameter();
                    pPageIndex.ParameterName = "PageIndex";
                    pPageIndex.Value = pageIndex;
                    pPageIndex.DbType = DbType.Int32;

                    var pPageSize = y.GetParameter();
                    pPageSize.ParameterName = "PageSize";
                    pPageSize.Value = pageSize;
                    pPageSize.DbType = DbType.Int32;

                    var pOrderBy = y.GetParameter();
                    pOrderBy.ParameterName = "OrderBy";
                    pOrderBy.Value = (int)orderBy;
                    pOrderBy.DbType = DbType.Int32;

                    var pAllowedCustomerRoleIds = y.GetParameter();
                    pAllowedCustomerRoleIds.ParameterName = "AllowedCustomerRoleIds";
                    pAllowedCustomerRoleIds.Value = commaSeparatedAllowedCustomerRoleIds;
                    pAllowedCustomerRoleIds.DbType = DbType.String;



                    return objectContext.ExecuteStoredProcedureList<Article>(
                        "Nop_ArticleDisplayedOnHomePageLoadAllPaged",
                        pStoreId,
                        pAllowedCustomerRoleIds,
                        pPageIndex,
                        pPageSize,
                        pOrderBy
                        ).ToList();

                }, 60);
#pragma warning restore 219

                key = string.Format("Nop.article.homepage.totalrecords-{0}-{1}-{2}-{3}-{4}",
                    x.CurrentStore.Id,
                    pageIndex,
                    pageSize,
                    orderBy,
                    commaSeparatedAllowedCustomerRoleIds);
                totalRecords = t.Get(key, () =>
                {
                    return objectContext.ExecuteFunction<int>("Nop_ArticleDisplayedOnHomePageLoadAllTotalRecords", x.CurrentStore.Id);
                }, 60);

                if (ag)
                {
                    DateTime dt2 = DateTime.Now;
                    TimeSpan dt = dt2 - dt1;
                    Debug(string.Format("SQL query execution time (ms): {0}; articles:{1}; totalRecords{2}",
                        dt.ToString(), articles.Count(), totalRecords));
                }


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
            var customerRolesList = w.CurrentCustomer.CustomerRoles
                .Where(cr => cr.Active)
                .Select(cr => cr.Id)
                .ToList();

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
            string key = string.Format(b + "navigation-{0}-{1}-{2}",
                x.CurrentStore.Id,
                w.WorkingLanguage.Id,
                commaSeparatedAllowedCustomerRoleIds);

            var rez = t.Get(key, () =>
            {
                //prepare the SQL parameters
                var pStoreId = y.GetParameter();
                pStoreId.ParameterName = "StoreId";
                pStoreId.Value = x.CurrentStore.Id;
                pStoreId.DbType = DbType.Int32;

                var pLanguageId = y.GetParameter();
                pLanguageId.ParameterName = "LanguageId";
                pLanguageId.Value = w.WorkingLanguage.Id;
                pLanguageId.DbType = DbType.Int32;

                var pAllowedCustomerRoleIds = y.GetParameter();
                pAllowedCustomerRoleIds.ParameterName = "AllowedCustomerRoleIds";
                pAllowedCustomerRoleIds.Value = commaSeparatedAllowedCustomerRoleIds;
                pAllowedCustomerRoleIds.DbType = DbType.String;


                var ids = objectContext.ExecuteStoredProcedureList<ArticleNavigationStoredProcedureIds>(
                    "Nop_ArticleGroupNavigationLoadAll",
                    pStoreId,
                    pLanguageId,
                    pAllowedCustomerRoleIds).ToList();

                //load and cache them 
                var result = new List<ArticleGroupNavigation>();
                foreach (var navigationIds in ids)
                {
                    var navigation = new ArticleGroupNavigation()
                    {
                        ArticleGroup = (from an in ArticleGroupService.AllowedArticleGroupsQuery
                                        where an.Id == navigationIds.ArticleGroupId
                                        select an).FirstOrDefault(),
                        NumberOfArticles = navigationIds.NumberOfArticles
                    };

                    result.Add(navigation);
                }
                return result;
            });
#pragma warning restore 219

            if (ag)
            {
                DateTime dt2 = DateTime.Now;
                TimeSpan dt = dt2 - dt1;
                Debug(string.Format("SQL query execution time for ArticleGroupNavigationLoadAll (ms): {0}; storeContext.CurrentStore.Id:{1}; workContext.WorkingLanguage:{2}; commaSeparatedAllowedCustomerRoleIds:{3}, Count:{4}",
                    dt.ToString(), x.CurrentStore.Id, w.WorkingLanguage.Id, commaSeparatedAllowedCustomerRoleIds, rez.Count()));
            }


            return rez;
        }

        #endregion

    }
}
