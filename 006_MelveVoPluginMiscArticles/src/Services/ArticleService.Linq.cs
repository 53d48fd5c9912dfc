/*
 * Serves the article reads through LINQ over the repositories. ReadableArticles keeps the articles
 * the current customer may see, and each reader narrows that set by group, home-page flag or
 * keywords. Sort orders the result, and PagedList pages it in memory. SearchArticles calls
 * SearchArticlesFromRepositories when the data provider is not the SQL Server one. Every filter
 * after the first article query runs on lists in memory, so each call reads all matching article
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVo.Plugin.Misc.Articles.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Security;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;

namespace MelveVo.Plugin.Misc.Articles.Services
{
    /// <summary>
    /// The results of the stored procedures, for providers other than SQL Server: LINQ over the repositories
    /// </summary>
    public partial class ArticleService
    {
        /// <summary>
        /// Published articles that the current customer's roles and the store (the current one unless given) may see (all of them when showHidden)
        /// </summary>
        private List<Article> ReadableArticles(bool showHidden = false, int storeId = 0)
        {
            // The query runs here. Every undeleted article is loaded, only published ones unless
            // showHidden, and the role and store checks then run in memory.
            var articles = _articleRepository.Table.Where(a => !a.Deleted && (showHidden || a.Published)).ToList();
            // With showHidden the role and store checks are skipped, so unpublished articles of
            // any store come back.
            if (showHidden)
                return articles;
            // Only active roles count. A customer whose roles are all inactive matches no ACL
            // record and sees only articles not subject to ACL.
            var roleIds = _workContext.CurrentCustomer.CustomerRoles.Where(r => r.Active).Select(r => r.Id).ToList();
            var aclRecords = EngineContext.Current.Resolve<Nop.Core.Data.IRepository<AclRecord>>().Table
                .Where(a => a.EntityName == "Article" && roleIds.Contains(a.CustomerRoleId)).Select(a => a.EntityId).ToList();
            // A storeId of 0 or less means the current store. The result is the ids of the
            // articles mapped to that store.
            var storeIds = _storeMappingService.GetALLStoreMappingEntityIds("Article", storeId > 0 ? storeId : _storeContext.CurrentStore.Id);
            // An article stays if it is open to all roles or one of the customer's roles has an
            // ACL record for it, and the same holds for stores. Example: article 7 with
            // SubjectToAcl true and no record for roles 3 or 5 is dropped, whatever its store
            // mapping.
            return articles.Where(a => (!a.SubjectToAcl || aclRecords.Contains(a.Id)) && (!a.LimitedToStores || storeIds.Contains(a.Id))).ToList();
        }

        /// <summary>
        /// All orders are descending except NameAsc. Default and any unlisted value sort by
        /// DateUtc, newest first.
        /// </summary>
        private static IEnumerable<Article> Sort(IEnumerable<Article> articles, ArticleSortingEnum orderBy) => orderBy switch
        {
            ArticleSortingEnum.CreatedOn => articles.OrderByDescending(a => a.CreatedOnUtc),
            ArticleSortingEnum.NameAsc => articles.OrderBy(a => a.Title),
            ArticleSortingEnum.NameDesc => articles.OrderByDescending(a => a.Title),
            ArticleSortingEnum.UpdatedOn => articles.OrderByDescending(a => a.UpdatedOnUtc),
            _ => articles.OrderByDescending(a => a.DateUtc)
        };

        /// <summary>
        /// The articles of a group (all articles for group 0), ordered, with their total
        /// </summary>
        private IPagedList<Article> ArticleReadFromRepositories(int articleGroupId, int pageIndex, int pageSize, ArticleSortingEnum orderBy)
        {
            // The default arguments exclude hidden articles and use the current store.
            var articles = ReadableArticles().AsEnumerable();
            // A group id of 0 or less leaves all readable articles in the list.
            if (articleGroupId > 0)
            {
                var mapped = _articleToGroupRepository.Table.Where(m => m.GroupId == articleGroupId).Select(m => m.ArticleId).ToList();
                articles = articles.Where(a => mapped.Contains(a.Id));
            }
            // The whole filtered list is sorted and materialised, and PagedList cuts the requested
            // page out of it.
            return new PagedList<Article>(Sort(articles, orderBy).ToList(), pageIndex, pageSize);
        }

        /// <summary>
        /// The articles marked for the home page, ordered, with their total
        /// </summary>
        private IPagedList<Article> HomePageArticlesFromRepositories(int pageIndex, int pageSize, ArticleSortingEnum orderBy) =>
            new PagedList<Article>(Sort(ReadableArticles().Where(a => a.ShowOnHomePage), orderBy).ToList(), pageIndex, pageSize);

        /// <summary>
        /// The first products mapped to the article, by display order
        /// </summary>
        private IList<Product> RelatedProductsFromRepositories(int articleId)
        {
            var productService = EngineContext.Current.Resolve<IProductService>();
            // Mappings are read in display order, with ties broken by mapping id. Each product is
            // loaded one at a time, and missing, deleted or unpublished products are dropped
            // before Take. Example: with ArticlePageProductsPerPage 4 and six mappings whose
            // second product is deleted, the first, third, fourth and fifth come back.
            return _articleProductRepository.Table.Where(ap => ap.ArticleId == articleId).OrderBy(ap => ap.DisplayOrder).ThenBy(ap => ap.Id)
                .Select(ap => ap.ProductId).ToList().Select(productService.GetProductById)
                .Where(p => p != null && !p.Deleted && p.Published).Take(_articlesSettings.ArticlePageProductsPerPage).ToList();
        }

        /// <summary>
        /// Articles whose title (and text, when searchDescriptions) or localized title has the keywords, in the groups given
        /// </summary>
        private IPagedList<Article> SearchArticlesFromRepositories(IList<int> articleGroupIds, int storeId, string keywords, bool searchDescriptions,
            int languageId, ArticleSortingEnum orderBy, bool showHidden, int pageIndex, int pageSize)
        {
            var articles = ReadableArticles(showHidden, storeId).AsEnumerable();
            // A null or empty list applies no group filter. Otherwise an article in any of the
            // given groups is kept.
            if (articleGroupIds != null && articleGroupIds.Count > 0)
            {
                var mapped = _articleToGroupRepository.Table.Where(m => articleGroupIds.Contains(m.GroupId)).Select(m => m.ArticleId).ToList();
                articles = articles.Where(a => mapped.Contains(a.Id));
            }
            // Blank keywords skip text matching, so only the group filter applies.
            if (!string.IsNullOrWhiteSpace(keywords))
            {
                // With languageId 0 no localized value is looked up. Otherwise this collects the
                // ids of articles whose localized Title contains the keywords, or whose Body does
                // when searchDescriptions. That match runs in the database query.
                var localized = languageId == 0 ? new List<int>() : EngineContext.Current.Resolve<Nop.Core.Data.IRepository<LocalizedProperty>>().Table
                    .Where(l => l.LocaleKeyGroup == "Article" && l.LanguageId == languageId && (l.LocaleKey == "Title" || (searchDescriptions && l.LocaleKey == "Body"))
                        && l.LocaleValue.Contains(keywords)).Select(l => l.EntityId).ToList();
                // The match on the article's own fields ignores case, and a null title or body
                // never matches.
                bool Has(string text) => text != null && text.Contains(keywords, StringComparison.InvariantCultureIgnoreCase);
                articles = articles.Where(a => Has(a.Title) || (searchDescriptions && Has(a.Body)) || localized.Contains(a.Id));
            }
            return new PagedList<Article>(Sort(articles, orderBy).ToList(), pageIndex, pageSize);
        }
    }
}
