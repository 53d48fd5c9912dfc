/*
 * Finds a page of articles by group ids, keywords, language, order and visibility. On the SQL
 * Server data provider it turns the arguments into parameters for the stored procedure
 * ArticleLoadAllPaged. These include the current customer's active role ids, the full-text
 * settings and an output parameter for the total. On any other provider it hands the same filters
 * to SearchArticlesFromRepositories and returns that result. When _showDebugInfo is set, the
 * procedure path logs its arguments and elapsed time through LogMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nop.Core;
using Nop.Core.Data;
using Nop.Services.Logging;
using MelveVo.Plugin.Misc.Articles.Domain;
using MelveVo.Plugin.Misc.Articles.Data;
using Microsoft.EntityFrameworkCore;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Core.Caching;
using System.Data;
using System.Data.Common;
using Nop.Core.Data.Extensions;
using Nop.Core.Domain.Common;
using Nop.Services.Events;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Misc.Articles.Services
{
    /// <summary>
    /// Article service
    /// </summary>
    public partial class ArticleService : IArticleService
    {
        #region Search articles
        /// <summary>
        /// Search articles
        /// </summary>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <param name="articleGroupIds">Article group identifiers</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="keywords">Keywords</param>
        /// <param name="searchDescriptions">Search descriptions</param>
        /// <param name="languageId">Language identifier</param>
        /// <param name="orderBy">Order by</param>
        /// <param name="showHidden">Show hidden articles</param>
        /// <returns>Articles</returns>
        public virtual IPagedList<Article> SearchArticles(int pageIndex = 0,
            int pageSize = int.MaxValue,
            IList<int> articleGroupIds = null,
            int storeId = 0, 
            string keywords = null,
            bool searchDescriptions = false,
            int languageId = 0, 
            ArticleSortingEnum orderBy = ArticleSortingEnum.Default,
            bool showHidden = false)
        {
            //used to measure performance
            DateTime? searchStartTime = DateTime.Now;

            // Holds the ids of the current customer's active roles, in the order the customer
            // lists them.
            List<int> searchedArticleGroupIds = new List<int>();
            foreach (int _cr in _workContext.CurrentCustomer.CustomerRoles.Where(cr => cr.Active).Select(cr => cr.Id).ToList())
            {
                int roleId = _cr;
                searchedArticleGroupIds.Add(roleId);
            }

            // Joins the role ids with commas and no spaces. Roles 3 and 5 give "3,5", and no
            // active roles give an empty string.
            string roleIdsCsv = string.Empty;
            for (int i = 0; i < searchedArticleGroupIds.Count; i++)
            {
                roleIdsCsv += searchedArticleGroupIds[i];
                if (i != searchedArticleGroupIds.Count - 1)
                    roleIdsCsv += ",";
            }

            // Group id 0 is removed from the list the caller passed, so the caller sees the
            // change. Remove drops only the first 0.
            if (articleGroupIds != null && articleGroupIds.Contains(0))
                articleGroupIds.Remove(0);
            // Joined the same way as the role ids: groups 4 and 9 give "4,9". A null or emptied
            // list gives an empty string, and that is what the procedure receives.
            string commaSeparatedArticleGroupIds = "";
            if (articleGroupIds != null)
                for (int i = 0; i < articleGroupIds.Count; i++)
                {
                    commaSeparatedArticleGroupIds += articleGroupIds[i];
                    if (i != articleGroupIds.Count - 1)
                        commaSeparatedArticleGroupIds += ",";
                }

            // Localized values are searched only for a positive languageId. Then they are always
            // searched with showHidden, and otherwise only when the current store has two or more
            // languages. Example: languageId 2 in a store with one language passes 0 as the
            // language.
            bool searchLocalizedValue = false;
            if (languageId > 0)
            {
                if (showHidden)
                    searchLocalizedValue = true;
                else
                    //ensure that we have at least two published languages
                    searchLocalizedValue =
                        _languageService.GetAllLanguages(storeId: _storeContext.CurrentStore.Id).Count >= 2;
            }

            // Both paths see int.MaxValue as int.MaxValue - 1.
            if (pageSize == int.MaxValue)
                pageSize--;
            // Any other provider takes the in-memory path and returns at once. That path skips the
            // debug log and checks roles itself instead of using roleIdsCsv.
            if (!(_dataProvider is Nop.Data.DataProviders.MsSqlNopDataProvider))
                return SearchArticlesFromRepositories(articleGroupIds, storeId, keywords, searchDescriptions, searchLocalizedValue ? languageId : 0, orderBy, showHidden, pageIndex, pageSize);
            //prepare parameters
            var pCommaSeparatedArticleGroupIds = _dataProvider.GetParameter();
            pCommaSeparatedArticleGroupIds.ParameterName = "CommaSeparatedArticleGroupIds";
            pCommaSeparatedArticleGroupIds.Value = commaSeparatedArticleGroupIds == null ? (object)DBNull.Value : (object)commaSeparatedArticleGroupIds;
            pCommaSeparatedArticleGroupIds.DbType = DbType.String;

            var pPageIndex = _dataProvider.GetParameter();
            pPageIndex.ParameterName = "PageIndex";
            pPageIndex.Value = pageIndex;
            pPageIndex.DbType = DbType.Int32;

            var pPageSize = _dataProvider.GetParameter();
            pPageSize.ParameterName = "PageSize";
            pPageSize.Value = pageSize;
            pPageSize.DbType = DbType.Int32;

            var pCommaSeparatedAllowedCustomerRoleIds = _dataProvider.GetParameter();
            pCommaSeparatedAllowedCustomerRoleIds.ParameterName = "CommaSeparatedAllowedCustomerRoleIds";
            pCommaSeparatedAllowedCustomerRoleIds.Value = roleIdsCsv;
            pCommaSeparatedAllowedCustomerRoleIds.DbType = DbType.String;

            var pStoreID = _dataProvider.GetParameter();
            pStoreID.ParameterName = "StoreId";
            // storeId goes to the procedure as given, 0 included, while the in-memory path turns 0
            // into the current store.
            pStoreID.Value = storeId;
            pStoreID.DbType = DbType.Int32;

            var pKeywords = _dataProvider.GetParameter();
            pKeywords.ParameterName = "Keywords";
            pKeywords.Value = keywords == null ? (object)DBNull.Value : keywords;
            pKeywords.DbType = DbType.String;

            var pSearchDescriptions = _dataProvider.GetParameter();
            pSearchDescriptions.ParameterName = "SearchDescriptions";
            pSearchDescriptions.Value = searchDescriptions;
            pSearchDescriptions.DbType = DbType.Boolean;

            var pUseFullTextSearch = _dataProvider.GetParameter();
            pUseFullTextSearch.ParameterName = "UseFullTextSearch";
            // Full-text use and mode come from the common settings, not from the caller.
            pUseFullTextSearch.Value = _commonSettings.UseFullTextSearch;
            pUseFullTextSearch.DbType = DbType.Boolean;

            var pFullTextMode = _dataProvider.GetParameter();
            pFullTextMode.ParameterName = "FullTextMode";
            pFullTextMode.Value = (int)_commonSettings.FullTextMode;
            pFullTextMode.DbType = DbType.Int32;

            var pLanguageId = _dataProvider.GetParameter();
            pLanguageId.ParameterName = "LanguageId";
            // A language is sent only when the check above allowed localized search; otherwise 0
            // is sent.
            pLanguageId.Value = searchLocalizedValue ? languageId : 0;
            pLanguageId.DbType = DbType.Int32;

            var pOrderBy = _dataProvider.GetParameter();
            pOrderBy.ParameterName = "OrderBy";
            pOrderBy.Value = (int)orderBy;
            pOrderBy.DbType = DbType.Int32;

            var pShowHidden = _dataProvider.GetParameter();
            pShowHidden.ParameterName = "ShowHidden";
            pShowHidden.Value = showHidden;
            pShowHidden.DbType = DbType.Boolean;

            // Its value is read back after the query and becomes the total of the returned page.
            var pTotalRecords = _dataProvider.GetOutputInt32Parameter("TotalRecords");

            // ToList runs the procedure and reads all rows. Output parameter values are available
            // only after the rows are read, so this must come before pTotalRecords is read.
            var articles = _articleObjectContext.EntityFromSql<Article>("ArticleLoadAllPaged",
                pCommaSeparatedArticleGroupIds,
                pPageIndex,
                pPageSize,
                pCommaSeparatedAllowedCustomerRoleIds,
                pStoreID,
                pKeywords,
                pSearchDescriptions,
                pUseFullTextSearch,
                pFullTextMode,
                pLanguageId,
                pOrderBy,
                pShowHidden,
                pTotalRecords).ToList();

            // A DBNull output gives a total of 0.
            int totalRecords = (pTotalRecords.Value != DBNull.Value) ? Convert.ToInt32(pTotalRecords.Value) : 0;

            //log article search event
            if (_showDebugInfo)
            {
                //stop measuring
                DateTime? searchEndTime = DateTime.Now;

                //calculate elapsed time
                var elapsed = searchEndTime.Value - searchStartTime.Value;

                //log it
                var logMessage = string.Format("Articles were searched. PageIndex: {0}, PageSize: {1}, AllowedArticleGroupIdsCsv: {2}, AllowedStoreIds: {3}, Keywords: {4}, SearchDescriptions: {5}, LanguageId: {6}, OrderBy: {7}, ShowHidden: {8}, Elapsed: {9}, TotalRecords: {10}",
                    pageIndex, pageSize, commaSeparatedArticleGroupIds, storeId, keywords, searchDescriptions, languageId, (int)orderBy, showHidden, elapsed.ToString(), articles.Count());
                // The TotalRecords in the message is the number of rows on this page. Elapsed
                // covers both building the parameters and running the query.
                LogMessage(logMessage);
            }

            // The rows are already a single page, so PagedList is given the procedure's total
            // instead of counting them. Example: 10 rows with TotalRecords 57 give a page whose
            // total count is 57.
            return new PagedList<Article>(articles, pageIndex, pageSize, totalRecords);
        }

        #endregion
    }
}
