using MelveVo.Plugin.Misc.Articles.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.Articles.Services
{
    /// <summary>
    /// Article service interface
    /// </summary>
    public partial interface IArticleService
    {
        /// <summary>
        /// Gets all articles
        /// </summary>
        /// <param name="articleTitle">Articles title; null to load all records</param>
        /// <param name="productId">productId</param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <param name="manufacturerId">manufacturerId</param>
        /// <param name="showHidden">A value indicating whether to show hidden records</param>
        /// <param name="storeId">Store identifier; 0 to load all records</param>
        /// <param name="categoryId">categoryId</param>
        /// <returns>Articles</returns>
        IPagedList<Article> GetAllArticles(string articleTitle = "", int productId = 0, int categoryId = 0, int manufacturerId = 0, int pageIndex = 0,
            int pageSize = int.MaxValue - 1, int storeId = 0, bool showHidden = false);
        /// <summary>
        /// Inserts an article
        /// </summary>
        /// <param name="article">Article</param>
        void InsertArticle(Article article);

        /// <summary>
        /// Gets an article
        /// </summary>
        /// <param name="articleId">Article identifier</param>
        /// <returns>Article</returns>
        Article GetArticleById(int articleId);

        /// <summary>
        /// Updates an article
        /// </summary>
        /// <param name="article">Article</param>
        void UpdateArticle(Article article);

        /// <summary>
        /// Deletes an article
        /// </summary>
        /// <param name="article">Article</param>
        void DeleteArticle(Article article);


        #region Products Article
        /// <summary>
        /// Gets all products articles
        /// </summary>
        /// <param name="articleId"></param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <returns>products articles</returns>
        IPagedList<ArticleProduct> GetProductsByArticleId(int articleId, int pageIndex,
            int pageSize, bool showHidden = false);

        /// <summary>
        /// Gets a products article
        /// </summary>
        /// <param name="productarticleId">articleproducts identifier</param>
        /// <returns>products article</returns>
        ArticleProduct GetArticleProductById(int productarticleId);
        /// <summary>
        /// Deletes a produycts article
        /// </summary>
        /// <param name="articleproduct">articleproduct</param>
        void DeleteArticleProduct(ArticleProduct articleproduct);

        /// <summary>
        /// Inserts a article products
        /// </summary>
        /// <param name="articleproduct">Article products</param>
        void InsertArticleProduct(ArticleProduct articleproduct);

        /// <summary>
        /// Updates the article products
        /// </summary>
        /// <param name="articleproduct">Article products</param>
        void UpdateArticleProduct(ArticleProduct articleproduct);
        #endregion

        #region Categories Article
        /// <summary>
        /// Gets article categories by article identifier
        /// </summary>
        /// <param name="articleId">Article identifier</param>
        /// <param name="showHidden"> A value indicating whether to show hidden records</param>
        /// <returns>Article category mapping collection</returns>
        IList<ArticleCategory> GetCategoriesByArticleId(int articleId, bool showHidden = false);

        /// <summary>
        /// Gets a article categories
        /// </summary>
        /// <param name="articlecategoryId">articlecategory identifier</param>
        /// <returns>article category</returns>
        ArticleCategory GetArticleCategoryById(int articlecategoryId);
        /// <summary>
        /// Deletes a article category
        /// </summary>
        /// <param name="articlecategory">articlecategory</param>
        void DeleteArticleCategory(ArticleCategory articlecategory);

        /// <summary>
        /// Inserts a article category
        /// </summary>
        /// <param name="articlecategory">Article categories</param>
        void InsertArticleCategory(ArticleCategory articlecategory);

        /// <summary>
        /// Updates the article category
        /// </summary>
        /// <param name="articlecategory">Article category</param>
        void UpdateArticleCategory(ArticleCategory articlecategory);
        #endregion

        #region Manufacturers Article
        /// <summary>
        /// Gets article manufacturers by article identifier
        /// </summary>
        /// <param name="articleId">Article identifier</param>
        /// <param name="showHidden">Show hidden</param>
        /// <returns>Article manufacturer mapping collection</returns>
        IList<ArticleManufacturer> GetManufacturersByArticleId(int articleId, bool showHidden = false);

        /// <summary>
        /// Gets a article manufacturer
        /// </summary>
        /// <param name="articleManufacturerId">article manufacturer identifier</param>
        /// <returns>Article manufacturer mapping</returns>
        ArticleManufacturer GetArticleManufacturerById(int articleManufacturerId);

        /// <summary>
        /// Deletes a article manufacturer
        /// </summary>
        /// <param name="articleManufacturer">Article manufacturer</param>
        void DeleteArticleManufacturer(ArticleManufacturer articleManufacturer);

        /// <summary>
        /// Inserts a article manufacturer
        /// </summary>
        /// <param name="articleManufacturer">Article manufacturer</param>
        void InsertArticleManufacturer(ArticleManufacturer articleManufacturer);

        /// <summary>
        /// Updates the article manufacturer
        /// </summary>
        /// <param name="articleManufacturer">Article manufacturer</param>
        void UpdateArticleManufacturer(ArticleManufacturer articleManufacturer);

        #endregion

        #region ArticleToGroup
        /// <summary>
        /// Gets article to group by article identifier
        /// </summary>
        /// <param name="articleId">Article identifier</param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <param name="showHidden"> A value indicating whether to show hidden records</param>
        /// <returns>Article to group mapping collection</returns>
        IPagedList<ArticleToGroup> GetArticleToGroupByArticleId(int articleId, int pageIndex = 0, int pageSize = int.MaxValue - 1, bool showHidden = false);

        /// <summary>
        /// Gets a article to group
        /// </summary>
        /// <param name="articletogroupId">articletogroup identifier</param>
        /// <returns>article to group</returns>
        ArticleToGroup GetArticleToGroupById(int articletogroupId);
        /// <summary>
        /// Deletes a article to group
        /// </summary>
        /// <param name="articletogroup">articletogroup</param>
        void DeleteArticleToGroup(ArticleToGroup articletogroup);

        /// <summary>
        /// Inserts a article to group
        /// </summary>
        /// <param name="articletogroup">Article to group</param>
        void InsertArticleToGroup(ArticleToGroup articletogroup);

        /// <summary>
        /// Updates the article to group
        /// </summary>
        /// <param name="articletogroup">Article to group</param>
        void UpdateArticleToGroup(ArticleToGroup articletogroup);
        /// <summary>
        /// Gets article to group by article group identifier
        /// </summary>
        /// <param name="articlegroupId">Article group identifier</param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <param name="showHidden"> A value indicating whether to show hidden records</param>
        /// <returns>Article to group mapping collection</returns>
        IPagedList<ArticleToGroup> GetArticleToGroupsByArticleGroupId(int articlegroupId, int pageIndex, int pageSize, bool showHidden = false);

        #endregion

        #region ArticleGroups
        /// <summary>
        /// Gets all article group
        /// </summary>
        /// <param name="groupName">Article group name</param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <param name="showHidden"> A value indicating whether to show hidden records</param>
        /// <returns>Article group collection</returns>
        IPagedList<ArticleGroup> GetAllArticleGroups(string groupName = "", int pageIndex = 0, int pageSize = int.MaxValue - 1, bool showHidden = false);

        /// <summary>
        /// Gets a article group
        /// </summary>
        /// <param name="articlegroupId">Article group identifier</param>
        /// <returns>Article group</returns>
        ArticleGroup GetArticleGroupById(int articlegroupId);
        /// <summary>
        /// Gets a  article group
        /// </summary>
        /// <param name="articlegroupName">Article group name</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>Article group</returns>
        ArticleGroup GetArticleGroupByName(string articlegroupName, int storeId = 0);

        /// <summary>
        /// Deletes a article group
        /// </summary>
        /// <param name="articlegroup">article group</param>
        void DeleteArticleGroup(ArticleGroup articlegroup);

        /// <summary>
        /// Inserts a article group
        /// </summary>
        /// <param name="articlegroup">Article group</param>
        void InsertArticleGroup(ArticleGroup articlegroup);

        /// <summary>
        /// Updates the article group
        /// </summary>
        /// <param name="articlegroup">Article group</param>
        void UpdateArticleGroup(ArticleGroup articlegroup);

        /// <summary>
        /// Gets all article groups by parent article group identifier
        /// </summary>
        /// <param name="parentGroupId">Parent article group identifier</param>
        /// <param name="showHidden">A value indicating whether to show hidden records</param>
        /// <returns>Article group collection</returns>
        IList<ArticleGroup> GetAllArticleGroupsByParentArticleGroupId(int parentGroupId, bool showHidden = false);
        #endregion

        #region Tag
        /// <summary>
        /// Gets all article by tag
        /// </summary>
        /// <param name="storeId">Store identifier; 0 to load all records</param>
        /// <param name="tag">tag</param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <param name="showHidden">A value indicating whether to show hidden records</param>
        /// <returns>Articles</returns>
        IPagedList<Article> GetAllArticlesByTag(int storeId = 0 ,
           string tag = "", int pageIndex = 0, int pageSize = int.MaxValue, bool showHidden = false);

        /// <summary>
        /// Gets all article tags
        /// </summary>
        /// <param name="storeId">Store identifier</param>
        /// <param name="showHidden">A value indicating whether to show hidden records</param>
        /// <returns>Product tags</returns>
        IList<ArticleTag> GetAllArticleTags(int storeId, bool showHidden = false);


        #endregion

        #region ArticleComment

        /// <summary>
        /// Gets all Comments
        /// </summary>
        /// <param name="customerId">Customer identifier</param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <returns>Comments</returns>
        IPagedList<ArticleComment> GetAllComments(int customerId,int pageIndex = 0, int pageSize = int.MaxValue - 1);

        /// <summary>
        /// Get article comment by identifier
        /// </summary>
        /// <param name="articleCommentId">ArticleComment identifier</param>
        /// <returns>Article comment</returns>
        ArticleComment GetArticleCommentById(int articleCommentId);

        /// <summary>
        /// Get article comments by identifiers
        /// </summary>
        /// <param name="commentIds">Article comment identifiers</param>
        /// <returns>Article comments</returns>
        IList<ArticleComment> GetArticleCommentsByIds(int[] commentIds);

        /// <summary>
        /// Deletes an article comment
        /// </summary>
        /// <param name="articleComment">Article comment</param>
        void DeleteArticleComment(ArticleComment articleComment);

        #endregion


        #region Gets a collection of related article


        /// <summary>
        /// Gets a collection of related articles by productId
        /// </summary>
        /// <param name="productId">product identifier</param>
        /// <returns>Article</returns>
        IList<Article> GetRelatedAriclesByProductId(int productId);
        #endregion
        #region Gets a collection of related product

        /// <summary>
        /// Gets a collection of related products by articleId
        /// </summary>
        /// <param name="articleId">article identifier</param>
        ///<param name="showHidden">A value indicating whether to show hidden records</param>
        /// <returns>Product</returns>
        IList<Product> GetRelatedProductsByArticleId(int articleId, bool showHidden = false);


        #endregion


        #region Gets a collection of article


        /// <summary>
        /// Gets all article by article group
        /// </summary>
        /// <param name="articleGroupId">Article group identifier </param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="orderBy">Order by condition</param>
        /// <returns>Articles</returns>
        IPagedList<Article> GetAllArticleRead(int articleGroupId = 0, int pageIndex = 0, int pageSize = int.MaxValue - 1,
            ArticleSortingEnum orderBy = ArticleSortingEnum.Default);
        /// <summary>
        /// Gets all articles displayed on the home page
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="orderBy">Order by condition</param>
        /// <returns>Article collection</returns>
        IPagedList<Article> GetAllArticlesDisplayedOnHomePage(int pageIndex = 0, int pageSize = int.MaxValue - 1,
            ArticleSortingEnum orderBy = ArticleSortingEnum.Default);


        /// <summary>
        /// Gets article group navigation
        /// </summary>
        /// <returns>Article group navigation collection</returns>
        IList<ArticleGroupNavigation> GetArticleGroupNavigation();

        #endregion



        #region  search

        /// <summary>
        /// Search articles
        /// </summary>
        /// <param name="storeId">Store identifier; 0 to load all records</param>
        /// <param name="articleGroupIds">A list of article group ID to filter by (at least one must match); pass null or empty list in order to load all articles; </param>
        /// <param name="keywords">Keywords</param>
        /// <param name="searchDescriptions">A value indicating whether to search by a specified "keyword" in article descriptions</param>
        /// <param name="languageId">Language identifier; 0 if you want to get all articles</param>
        /// <param name="orderBy">Order by</param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <param name="showHidden">A value indicating whether to show hidden records</param>
        /// <returns>Articles</returns>
        IPagedList<Article> SearchArticles(
            int pageIndex = 0,
            int pageSize = int.MaxValue,
            IList<int> articleGroupIds = null,
            int storeId = 0, string keywords = null, bool searchDescriptions = false,
            int languageId = 0,
            ArticleSortingEnum orderBy = ArticleSortingEnum.Default,
            bool showHidden = false);
        #endregion
    }
}
