/*
 * Builds the flat rows of the article group navigation, filtered by the given customer roles, the
 * current store and the working language. The role id string is first reduced to integer entries.
 * On the SQL Server data provider, a formatted command text runs on the Entity Framework
 * connection and each row is read into an ArticleGroupNavigation. Other providers get the same
 * kind of rows built in memory from repositories. The article settings decide whether counts are
 * shown, whether they include subgroups and whether articles appear as rows.
 */
using MelveVo.Plugin.Misc.Articles.Domain;
using Microsoft.EntityFrameworkCore;
using Nop.Data;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Localization;
using Nop.Core;
using Nop.Services.Security;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Misc.Articles.Services
{
    public partial class ArticleService : IArticleService
    {
        #region Methods     
        
        public List<ArticleGroupNavigation> GetArticleNavigation(string commaSeparatedAllowedCustomerRoleIds)
        {
            List<ArticleGroupNavigation> result = new List<ArticleGroupNavigation>();

            // Keeps only trimmed entries that parse as integers, e.g. " 3, x,5 " becomes "3,5";
            // the string is placed into the command text and later read with int.Parse, so this
            // filter serves both.
            var roleIds = string.Join(",", (commaSeparatedAllowedCustomerRoleIds ?? string.Empty)
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(id => id.Trim())
                .Where(id => int.TryParse(id, out _)));

            if (!(_dataProvider is Nop.Data.DataProviders.MsSqlNopDataProvider))
                return GetArticleNavigationFromRepositories(roleIds);

            // The connection is opened only if it was closed, and the finally block closes it only
            // in that case, so a connection that was already open is left open.
            var dbcontext = _dbContext as DbContext;
            var connection = dbcontext.Database.GetDbConnection();
            var isClosed = connection.State == System.Data.ConnectionState.Closed;

            try
            {
                if (isClosed) connection.Open();
                var _command = dbcontext.Database.GetDbConnection().CreateCommand();
                // The format string's placeholders receive, in order, the role ids, store id,
                // language id and the three display settings.
                _command.CommandText = string.Format(MelveVo.Plugin.Misc.Articles.StoredProcedures.GetArticleNavigation,
                    roleIds,
                    _storeContext.CurrentStore.Id,
                    _workContext.WorkingLanguage.Id,                    
                    _articlesSettings.ShowArticleGroupArticleNumber,
                    _articlesSettings.ShowGroupArticleNumberIncludingSubgroups,
                    _articlesSettings.ShowArticlesInArticleGroupNavigation);

                _command.CommandType = System.Data.CommandType.Text;
                using (System.Data.Common.DbDataReader reader = _command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(new MelveVo.Plugin.Misc.Articles.Domain.ArticleGroupNavigation
                        {
                            Id = Convert.ToInt32(reader["Id"]),
                            Name = reader["Name"].ToString(),
                            ParentGroupId = Convert.ToInt32(reader["ParentGroupId"]),
                            NumberOfArticles = Convert.ToInt32(reader["NumberOfArticles"]),
                            IsGroup = Convert.ToBoolean(reader["IsGroup"]),
                            SeName = reader["SeName"].ToString(),
                            Level = Convert.ToInt32(reader["Level"]),
                            DisplayOrder = Convert.ToInt32(reader["DisplayOrder"]),

                        });
                    }
                }
            }
            catch
            {
                // Any failure while running or reading the query yields an empty list instead of
                // an exception, discarding rows already read.
                result = new List<ArticleGroupNavigation>();
            }
            finally
            {
                if (isClosed && connection.State == System.Data.ConnectionState.Open) connection.Close();
            }

            return result;
        }

        /// <summary>
        /// The rows of the navigation query, for providers other than SQL Server: the published groups
        /// the roles and the store may see, parent first by display order, and their articles as leaves
        /// </summary>
        private List<ArticleGroupNavigation> GetArticleNavigationFromRepositories(string roleIds)
        {
            // int.Parse cannot throw here because the caller kept only integer entries.
            var roles = roleIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
            var storeId = _storeContext.CurrentStore.Id;
            var languageId = _workContext.WorkingLanguage.Id;
            var aclRepository = Nop.Core.Infrastructure.EngineContext.Current.Resolve<Nop.Core.Data.IRepository<Nop.Core.Domain.Security.AclRecord>>();
            var localizedRepository = Nop.Core.Infrastructure.EngineContext.Current.Resolve<Nop.Core.Data.IRepository<LocalizedProperty>>();
            var urlRecordRepository = Nop.Core.Infrastructure.EngineContext.Current.Resolve<Nop.Core.Data.IRepository<Nop.Core.Domain.Seo.UrlRecord>>();

            // A record passes when it is not subject to ACL or an ACL row links it to one of the
            // roles, and when it is not limited to stores or is mapped to the current store; the
            // ACL part queries the repository per record.
            bool Allowed(string entityName, int id, bool subjectToAcl, bool limitedToStores) =>
                (!subjectToAcl || aclRepository.Table.Any(a => a.EntityName == entityName && a.EntityId == id && roles.Contains(a.CustomerRoleId))) &&
                (!limitedToStores || _storeMappingService.GetALLStoreMappingEntityIds(entityName, storeId).Contains(id));
            // Uses the localized value for the working language, falling back to the given default
            // when none exists or it is empty.
            string Localized(string group, int id, string key, string value) =>
                localizedRepository.Table.Where(l => l.LocaleKeyGroup == group && l.EntityId == id && l.LocaleKey == key && l.LanguageId == languageId)
                    .Select(l => l.LocaleValue).FirstOrDefault() is string text && text.Length > 0 ? text : value;
            // Active slugs for the working language or language 0 are ordered by LanguageId
            // descending, so a language-specific slug wins over the neutral one; no slug gives an
            // empty string.
            string SeName(string entityName, int id) =>
                urlRecordRepository.Table.Where(u => u.EntityName == entityName && u.EntityId == id && u.IsActive && (u.LanguageId == languageId || u.LanguageId == 0))
                    .OrderByDescending(u => u.LanguageId).Select(u => u.Slug).FirstOrDefault() ?? string.Empty;

            // Published, non-deleted rows are filtered in the database, then materialized so the
            // ACL and store checks can run on each row in memory.
            var groups = _articleGroupRepository.Table.Where(g => g.Published && !g.Deleted).ToList()
                .Where(g => Allowed("ArticleGroup", g.Id, g.SubjectToAcl, g.LimitedToStores)).ToList();
            var articles = _articleRepository.Table.Where(a => a.Published && !a.Deleted).ToList()
                .Where(a => Allowed("Article", a.Id, a.SubjectToAcl, a.LimitedToStores)).ToDictionary(a => a.Id);
            // Only links to visible articles are kept, so hidden articles are neither listed nor
            // counted.
            var mappings = _articleToGroupRepository.Table.ToList().Where(m => articles.ContainsKey(m.ArticleId)).ToList();

            // The group id plus the ids of all visible descendants, found recursively among the
            // filtered groups.
            List<int> Subtree(int groupId) =>
                new[] { groupId }.Concat(groups.Where(g => g.ParentGroupId == groupId).SelectMany(g => Subtree(g.Id))).ToList();

            var result = new List<ArticleGroupNavigation>();
            // Appends rows depth-first: each child group of parentGroupId, ordered by DisplayOrder
            // then Id, then its subgroups, then, when enabled, its articles one level deeper.
            // Because the walk starts at 0, a group whose parent is hidden is never reached, nor
            // are its descendants.
            void Add(int parentGroupId, int level)
            {
                foreach (var group in groups.Where(g => g.ParentGroupId == parentGroupId).OrderBy(g => g.DisplayOrder).ThenBy(g => g.Id))
                {
                    var countedGroups = _articlesSettings.ShowGroupArticleNumberIncludingSubgroups ? Subtree(group.Id) : new List<int> { group.Id };
                    // Counting distinct article ids keeps an article linked to both a group and
                    // its child from counting twice, e.g. article 7 in group 1 and its child 2
                    // gives group 1 a count of 1 with subgroups included; with the number switched
                    // off the count is 0.
                    result.Add(new ArticleGroupNavigation
                    {
                        Id = group.Id,
                        Name = Localized("ArticleGroup", group.Id, "Name", group.Name),
                        ParentGroupId = group.ParentGroupId,
                        NumberOfArticles = _articlesSettings.ShowArticleGroupArticleNumber
                            ? mappings.Where(m => countedGroups.Contains(m.GroupId)).Select(m => m.ArticleId).Distinct().Count() : 0,
                        IsGroup = true,
                        SeName = SeName("ArticleGroup", group.Id),
                        Level = level,
                        DisplayOrder = group.DisplayOrder
                    });
                    // Subgroups are added before this group's own articles, so article rows follow
                    // the whole subtree.
                    Add(group.Id, level + 1);
                    if (!_articlesSettings.ShowArticlesInArticleGroupNavigation)
                        continue;
                    foreach (var mapping in mappings.Where(m => m.GroupId == group.Id).OrderBy(m => m.DisplayOrder).ThenBy(m => m.ArticleId))
                        result.Add(new ArticleGroupNavigation
                        {
                            Id = mapping.ArticleId,
                            Name = Localized("Article", mapping.ArticleId, "Title", articles[mapping.ArticleId].Title),
                            ParentGroupId = group.Id,
                            IsGroup = false,
                            SeName = SeName("Article", mapping.ArticleId),
                            Level = level + 1,
                            DisplayOrder = mapping.DisplayOrder
                        });
                }
            }
            Add(0, 0);
            return result;
        }
        #endregion
    }
}
