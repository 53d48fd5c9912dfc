/*
 * Extension helpers for the article plugin's domain objects. They find article links to products,
 * categories, manufacturers and groups by their two ids, and order groups into a parent-first tree
 * list. They also walk a group's parent chain into a breadcrumb, in three ways, and split an
 * article's comma-separated tags. The three breadcrumb walks differ in where parents come from and
 * when they stop: the article service with a ten-level cap, a caller-supplied list with visited
 * ids, or the service plus published, ACL and store checks.
 */
using MelveVo.Plugin.Misc.Articles.Domain;
using MelveVo.Plugin.Misc.Articles.Services;
using Nop.Core.Domain.Seo;
using Nop.Services.Security;
using Nop.Services.Stores;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveVo.Plugin.Misc.Articles
{
    public static class ArticlesExtensions
    {
        /// <summary>
        /// Scans the list in order and returns the first link whose product and article ids both
        /// match, so with duplicates the earliest wins; no match gives null.
        /// </summary>
        public static ArticleProduct FindProductArticle(this IList<ArticleProduct> source,
            int productId, int articleId)
        {
            foreach (var productArticle in source)
                if (productArticle.ProductId == productId && productArticle.ArticleId == articleId)
                    return productArticle;

            return null;
        }

        public static ArticleCategory FindCategoryArticle(this IList<ArticleCategory> source,
            int categoryId, int articleId)
        {
            foreach (var ource in source)
                if (ource.CategoryId == categoryId && ource.ArticleId == articleId)
                    return ource;

            return null;
        }

        public static ArticleManufacturer FindManufacturerArticle(this IList<ArticleManufacturer> source,
            int manufacturerId, int articleId)
        {
            foreach (var manufacturerArticle in source)
                if (manufacturerArticle.ManufacturerId == manufacturerId && manufacturerArticle.ArticleId == articleId)
                    return manufacturerArticle;

            return null;
        }

        public static ArticleToGroup FindArticleToGroup(this IList<ArticleToGroup> source,
            int groupId, int articleId)
        {
            foreach (var articleToGroup in source)
                if (articleToGroup.GroupId == groupId && articleToGroup.ArticleId == articleId)
                    return articleToGroup;

            return null;
        }


        /// <summary>
        /// Orders groups depth-first: each group whose ParentGroupId equals parentId is followed at
        /// once by its whole subtree, in the list's own order. For example, with A(1, parent 0),
        /// B(2, parent 1) and C(3, parent 9) the tree gives A, B, and C is appended because only 2
        /// of 3 were placed.
        /// </summary>
        public static IList<ArticleGroup> SortCategoriesForTree(this IList<ArticleGroup> source,
            int parentId = 0, bool ignoreCategoriesWithoutExistingParent = false)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            var result = new List<ArticleGroup>();

            foreach (var cat in source.ToList().FindAll(c => c.ParentGroupId == parentId))
            {
                result.Add(cat);
                // Recursion passes true so leftover groups are appended once, by the outermost
                // call, not inside every subtree.
                result.AddRange(SortCategoriesForTree(source, cat.Id, true));
            }
            if (ignoreCategoriesWithoutExistingParent || result.Count == source.Count)
                return result;

            // Groups whose parent chain never reaches parentId are kept after the tree, so no
            // group is dropped.
            foreach (var cat in source)
                if (result.FirstOrDefault(x => x.Id == cat.Id) == null)
                    result.Add(cat);

            return result;
        }

        /// <summary>
        /// Builds a root-first path joined with "/" by asking the service for each parent in turn,
        /// e.g. Tech under News gives "News/Tech". The walk ends at a null or deleted group, or
        /// after ten levels, which also bounds a cycle of parents.
        /// </summary>
        public static string GetArticleGroupBreadCrumb(this ArticleGroup articleGroup, IArticleService articlegroupService)
        {
            string result = string.Empty;
            int level = 0;
            while (articleGroup != null
                && !articleGroup.Deleted
                && level < 10)
            {
                level++;
                var name = articleGroup.Name;
                if (String.IsNullOrEmpty(result))
                {
                    result = name;
                }
                else
                {
                    result = name + "/" + result;
                }
                articleGroup = articlegroupService.GetArticleGroupById(articleGroup.ParentGroupId);
            }
            return result;
        }
        /// <summary>
        /// Same walk, but parents come from allGroups, so no service call is made, and names are
        /// joined with the separator padded by spaces, e.g. "News &gt;&gt; Tech". A parent id not
        /// found in the list ends the walk.
        /// </summary>
        public static string GetFormattedBreadCrumb(this ArticleGroup articlegroup,
                  IList<ArticleGroup> allGroups,
            string separator = ">>")
        {
            if (articlegroup == null)
                throw new ArgumentNullException(nameof(articlegroup));

            if (allGroups == null)
                throw new ArgumentNullException(nameof(allGroups));

            string result = string.Empty;

            //used to prevent circular references
            var alreadyProcessedCategoryIds = new List<int>();

            while (articlegroup != null && //not null
                !articlegroup.Deleted && //not deleted
                !alreadyProcessedCategoryIds.Contains(articlegroup.Id)) //prevent circular references
            {
                if (String.IsNullOrEmpty(result))
                {
                    result = articlegroup.Name;
                }
                else
                {
                    result = string.Format("{0} {1} {2}",
                        articlegroup.Name,
                        separator,
                        result);
                }

                alreadyProcessedCategoryIds.Add(articlegroup.Id);
                    articlegroup = (from c in allGroups where c.Id == articlegroup.ParentGroupId select c)
                        .FirstOrDefault();
            }

            return result;

        }

        /// <summary>
        /// Returns the groups from the root down to this one. Unless showHidden is true, an
        /// unpublished, ACL-denied or store-unmapped group ends the walk, so only the groups below
        /// it are returned; if this group itself fails, the list is empty.
        /// </summary>
        public static IList<ArticleGroup> GetArticleGroupBreadCrumb(this ArticleGroup articleGroup,
            IArticleService articleService,
            IAclService aclService, IStoreMappingService storeMappingService,
            bool showHidden = false)
        {
            if (articleGroup == null)
                throw new ArgumentNullException(nameof(articleGroup));

            var result = new List<ArticleGroup>();

            //used to prevent circular references
            var alreadyProcessedCategoryIds = new List<int>();

            while (articleGroup != null && //not null
                !articleGroup.Deleted && //not deleted
                (showHidden || articleGroup.Published) && //published
                (showHidden || aclService.Authorize(articleGroup)) && //ACL
                (showHidden || storeMappingService.Authorize(articleGroup)) && //Store mapping
                !alreadyProcessedCategoryIds.Contains(articleGroup.Id)) //prevent circular references
            {
                result.Add(articleGroup);

                alreadyProcessedCategoryIds.Add(articleGroup.Id);

                articleGroup = articleService.GetArticleGroupById(articleGroup.ParentGroupId);
            }
            // Groups were gathered child first; reversing gives root-first order.
            result.Reverse();
            return result;
        }

        /// <summary>
        /// Splits Tags on commas, trims each piece and drops empty ones, e.g. "a, ,b," gives
        /// ["a","b"]. A null or empty Tags value gives an empty array, not null.
        /// </summary>
        public static string[] ParseTags(this Article article)
        {
            if (article == null)
                throw new ArgumentNullException(nameof(article));

            var result = new List<string>();

            if (!string.IsNullOrEmpty(article.Tags))
            {
                string[] tags = article.Tags.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                for (int i = 0; i < tags.Length; i++)
                {
                    string tag = tags[i].Trim();

                    // Whitespace-only pieces survive RemoveEmptyEntries but become empty after
                    // Trim, so they are skipped here.
                    if (!string.IsNullOrEmpty(tag))
                        result.Add(tag);

                }
            }

            return result.ToArray();
        }
    }
}
