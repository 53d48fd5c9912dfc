namespace MelveVo.Plugin.Misc.Articles
{
    /// <summary>
    /// T-SQL texts run on SQL Server
    /// </summary>
    public static class StoredProcedures
    {
        /// <summary>
        /// The article group navigation: {0} allowed role ids (csv), {1} store id, {2} language id,
        /// {3} show the article number, {4} count the subgroups' articles too, {5} list the articles as leaves.
        /// Columns: Id, Name, ParentGroupId, NumberOfArticles, IsGroup, SeName, Level, DisplayOrder; parents first.
        /// </summary>
        public const string GetArticleNavigation = @"
DECLARE @Roles TABLE (Id int); INSERT INTO @Roles SELECT CAST(value AS int) FROM STRING_SPLIT('{0}', ',') WHERE value <> '';
DECLARE @StoreId int = {1}, @LanguageId int = {2}, @ShowNumber bit = CASE WHEN '{3}' = 'True' THEN 1 ELSE 0 END,
    @IncludeSubgroups bit = CASE WHEN '{4}' = 'True' THEN 1 ELSE 0 END, @ShowArticles bit = CASE WHEN '{5}' = 'True' THEN 1 ELSE 0 END;
WITH G AS (
    SELECT g.Id, g.Name, g.ParentGroupId, g.DisplayOrder FROM ArticleGroup g
    WHERE g.Published = 1 AND g.Deleted = 0
      AND (g.SubjectToAcl = 0 OR EXISTS (SELECT 1 FROM AclRecord a WHERE a.EntityName = 'ArticleGroup' AND a.EntityId = g.Id AND a.CustomerRoleId IN (SELECT Id FROM @Roles)))
      AND (g.LimitedToStores = 0 OR EXISTS (SELECT 1 FROM StoreMapping s WHERE s.EntityName = 'ArticleGroup' AND s.EntityId = g.Id AND s.StoreId = @StoreId))),
A AS (
    SELECT a.Id, a.Title FROM Article a
    WHERE a.Published = 1 AND a.Deleted = 0
      AND (a.SubjectToAcl = 0 OR EXISTS (SELECT 1 FROM AclRecord r WHERE r.EntityName = 'Article' AND r.EntityId = a.Id AND r.CustomerRoleId IN (SELECT Id FROM @Roles)))
      AND (a.LimitedToStores = 0 OR EXISTS (SELECT 1 FROM StoreMapping s WHERE s.EntityName = 'Article' AND s.EntityId = a.Id AND s.StoreId = @StoreId))),
T AS (
    SELECT Id, ParentGroupId, DisplayOrder, 0 AS Level, CAST(RIGHT('0000000000' + CAST(DisplayOrder AS varchar(10)), 10) + RIGHT('0000000000' + CAST(Id AS varchar(10)), 10) AS varchar(4000)) AS Path FROM G WHERE ParentGroupId = 0
    UNION ALL
    SELECT G.Id, G.ParentGroupId, G.DisplayOrder, T.Level + 1, CAST(T.Path + RIGHT('0000000000' + CAST(G.DisplayOrder AS varchar(10)), 10) + RIGHT('0000000000' + CAST(G.Id AS varchar(10)), 10) AS varchar(4000)) FROM G JOIN T ON G.ParentGroupId = T.Id)
SELECT * FROM (
    SELECT T.Id, COALESCE(NULLIF(lp.LocaleValue, ''), G.Name) AS Name, T.ParentGroupId,
        CASE WHEN @ShowNumber = 0 THEN 0 ELSE (SELECT COUNT(DISTINCT m.ArticleId) FROM ArticleToGroup m JOIN A ON A.Id = m.ArticleId JOIN T S ON S.Id = m.GroupId
            WHERE S.Id = T.Id OR (@IncludeSubgroups = 1 AND S.Path LIKE T.Path + '%')) END AS NumberOfArticles,
        CAST(1 AS bit) AS IsGroup, COALESCE((SELECT TOP 1 u.Slug FROM UrlRecord u WHERE u.EntityName = 'ArticleGroup' AND u.EntityId = T.Id AND u.IsActive = 1 AND u.LanguageId IN (0, @LanguageId) ORDER BY u.LanguageId DESC), '') AS SeName,
        T.Level, T.DisplayOrder, T.Path AS SortPath
    FROM T JOIN G ON G.Id = T.Id
    LEFT JOIN LocalizedProperty lp ON lp.LocaleKeyGroup = 'ArticleGroup' AND lp.LocaleKey = 'Name' AND lp.EntityId = T.Id AND lp.LanguageId = @LanguageId
    UNION ALL
    SELECT A.Id, A.Title, m.GroupId, 0, CAST(0 AS bit),
        COALESCE((SELECT TOP 1 u.Slug FROM UrlRecord u WHERE u.EntityName = 'Article' AND u.EntityId = A.Id AND u.IsActive = 1 AND u.LanguageId IN (0, @LanguageId) ORDER BY u.LanguageId DESC), ''),
        T.Level + 1, m.DisplayOrder, T.Path + '~' + RIGHT('0000000000' + CAST(m.DisplayOrder AS varchar(10)), 10)
    FROM ArticleToGroup m JOIN A ON A.Id = m.ArticleId JOIN T ON T.Id = m.GroupId WHERE @ShowArticles = 1) N
ORDER BY SortPath";
    }
}
