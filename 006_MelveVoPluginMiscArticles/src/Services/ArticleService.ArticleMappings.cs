using System;
using System.Collections.Generic;
using System.Linq;
using MelveVo.Plugin.Misc.Articles.Domain;
using Nop.Core;
using Nop.Services.Events;

namespace MelveVo.Plugin.Misc.Articles.Services
{
    /// <summary>
    /// Article service
    /// </summary>
    public partial class ArticleService : IArticleService
    {
        #region Methods

        /// <summary>
        /// Updates the article
        /// </summary>
        /// <param name="article">Article</param>
        public virtual void UpdateArticle(Article article)
        {
            if (article == null)
                throw new ArgumentNullException(nameof(article));

            _articleRepository.Update(article);

            //cache
            _cacheManager.RemoveByPrefix(ArticlesPatternKey);
            _staticCacheManager.RemoveByPrefix("MelveVo.Articles.");

            //event notification
            _eventPublisher.EntityUpdated(article);
        }

        /// <summary>
        /// Deletes a article
        /// </summary>
        /// <param name="article">Article</param>
        public virtual void DeleteArticle(Article article)
        {
            if (article == null)
                throw new ArgumentNullException(nameof(article));

            _articleRepository.Delete(article);

            //cache
            _cacheManager.RemoveByPrefix(ArticlesPatternKey);
            _staticCacheManager.RemoveByPrefix("MelveVo.Articles.");

            //event notification
            _eventPublisher.EntityDeleted(article);
        }

        /// <summary>
        /// Gets product articles by article identifier
        /// </summary>
        /// <param name="articleId">Articles identifier</param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <param name="showHidden">A value indicating whether to show hidden records</param>
        /// <returns>Product Articles</returns>
        public virtual IPagedList<ArticleProduct> GetProductsByArticleId(int articleId, int pageIndex, int pageSize, bool showHidden = false)
        {
            if (articleId == 0)
                return new PagedList<ArticleProduct>(new List<ArticleProduct>(), pageIndex, pageSize);

            //paging
            var fetchSize = pageSize == int.MaxValue ? int.MaxValue - 1 : pageSize;

            var query = _articleProductRepository.Table.Where(pm => pm.ArticleId == articleId);
            query = query.OrderBy(pm => pm.Id);

            var productArticles = new PagedList<ArticleProduct>(query, pageIndex, fetchSize);
            return productArticles;
        }

        /// <summary>
        /// Gets a article
        /// </summary>
        /// <param name="productarticleId">article identifier</param>
        /// <returns>article</returns>
        public virtual ArticleProduct GetArticleProductById(int productarticleId)
        {
            if (productarticleId == 0)
                return null;

            return _articleProductRepository.GetById(productarticleId);
        }

        /// <summary>
        /// Deletes a article
        /// </summary>
        /// <param name="articleproduct">PArticle</param>
        public virtual void DeleteArticleProduct(ArticleProduct articleproduct)
        {
            if (articleproduct == null)
                throw new ArgumentNullException(nameof(articleproduct));

            _articleProductRepository.Delete(articleproduct);

            //cache
            _staticCacheManager.RemoveByPrefix("MelveVo.Articles.");

            //event notification
            _eventPublisher.EntityDeleted(articleproduct);
        }

        /// <summary>
        /// Inserts a product article
        /// </summary>
        /// <param name="articleproduct">Product Article</param>
        public virtual void InsertArticleProduct(ArticleProduct articleproduct)
        {
            if (articleproduct == null)
                throw new ArgumentNullException(nameof(articleproduct));

            _articleProductRepository.Insert(articleproduct);

            //cache
            _staticCacheManager.RemoveByPrefix("MelveVo.Articles.");

            //event notification
            _eventPublisher.EntityInserted(articleproduct);
        }

        /// <summary>
        /// Updates the product article
        /// </summary>
        /// <param name="articleproduct">Product Article</param>
        public virtual void UpdateArticleProduct(ArticleProduct articleproduct)
        {
            if (articleproduct == null)
                throw new ArgumentNullException(nameof(articleproduct));

            _articleProductRepository.Update(articleproduct);

            //cache
            _staticCacheManager.RemoveByPrefix("MelveVo.Articles.");

            //event notification
            _eventPublisher.EntityUpdated(articleproduct);
        }

        /// <summary>
        /// Gets a article's categories
        /// </summary>
        /// <param name="articleId">Articles identifier</param>
        /// <param name="showHidden"> A value indicating whether to show hidden records</param>
        /// <returns>Article categories</returns>
        public virtual IList<ArticleCategory> GetCategoriesByArticleId(int articleId, bool showHidden = false)
        {
            if (articleId == 0)
                return new List<ArticleCategory>();

            var query = _articleCategoryRepository.Table.Where(pm => pm.ArticleId == articleId);

            return query.ToList();
        }

        /// <summary>
        /// Gets a article category
        /// </summary>
        /// <param name="articlecategoryId">Article category identifier</param>
        /// <returns>Article category</returns>
        public virtual ArticleCategory GetArticleCategoryById(int articlecategoryId)
        {
            if (articlecategoryId == 0)
                return null;

            return _articleCategoryRepository.GetById(articlecategoryId);
        }

        /// <summary>
        /// Deletes a article category manufacturer
        /// </summary>
        /// <param name="articlecategory">Article category</param>
        public virtual void DeleteArticleCategory(ArticleCategory articlecategory)
        {
            if (articlecategory == null)
                throw new ArgumentNullException(nameof(articlecategory));

            _articleCategoryRepository.Delete(articlecategory);

            //cache
            _staticCacheManager.RemoveByPrefix("MelveVo.Articles.");

            //event notification
            _eventPublisher.EntityDeleted(articlecategory);
        }

        /// <summary>
        /// Inserts a article category
        /// </summary>
        /// <param name="articlecategory">Article category</param>
        public virtual void InsertArticleCategory(ArticleCategory articlecategory)
        {
            if (articlecategory == null)
                throw new ArgumentNullException(nameof(articlecategory));

            _articleCategoryRepository.Insert(articlecategory);

            //cache
            _staticCacheManager.RemoveByPrefix("MelveVo.Articles.");

            //event notification
            _eventPublisher.EntityInserted(articlecategory);
        }

        /// <summary>
        /// Updates the article category
        /// </summary>
        /// <param name="articlecategory">Article category</param>
        public virtual void UpdateArticleCategory(ArticleCategory articlecategory)
        {
            if (articlecategory == null)
                throw new ArgumentNullException(nameof(articlecategory));

            _articleCategoryRepository.Update(articlecategory);

            //cache
            _staticCacheManager.RemoveByPrefix("MelveVo.Articles.");

            //event notification
            _eventPublisher.EntityUpdated(articlecategory);
        }

        /// <summary>
        /// Gets a article's manufacturers
        /// </summary>
        /// <param name="articleId">Articles identifier</param>
        /// <param name="showHidden"> A value indicating whether to show hidden records</param>
        /// <returns>Article manufacturers</returns>
        public virtual IList<ArticleManufacturer> GetManufacturersByArticleId(int articleId, bool showHidden = false)
        {
            if (articleId == 0)
                return new List<ArticleManufacturer>();

            var query = _articleManufacturerRepository.Table.Where(pm => pm.ArticleId == articleId);

            return query.ToList();
        }

        /// <summary>
        /// Gets a article manufacturer
        /// </summary>
        /// <param name="articleManufacturerId">Article manufacturer identifier</param>
        /// <returns>Article manufacturer</returns>
        public virtual ArticleManufacturer GetArticleManufacturerById(int articleManufacturerId)
        {
            if (articleManufacturerId == 0)
                return null;

            return _articleManufacturerRepository.GetById(articleManufacturerId);
        }

        /// <summary>
        /// Deletes a article manufacturer
        /// </summary>
        /// <param name="articleManufacturer">Article manufacturer</param>
        public virtual void DeleteArticleManufacturer(ArticleManufacturer articleManufacturer)
        {
            if (articleManufacturer == null)
                throw new ArgumentNullException(nameof(articleManufacturer));

            _articleManufacturerRepository.Delete(articleManufacturer);

            //cache
            _staticCacheManager.RemoveByPrefix("MelveVo.Articles.");

            //event notification
            _eventPublisher.EntityDeleted(articleManufacturer);
        }

        /// <summary>
        /// Inserts a article manufacturer
        /// </summary>
        /// <param name="articleManufacturer">Article manufacturer</param>
        public virtual void InsertArticleManufacturer(ArticleManufacturer articleManufacturer)
        {
            if (articleManufacturer == null)
                throw new ArgumentNullException(nameof(articleManufacturer));

            _articleManufacturerRepository.Insert(articleManufacturer);

            //cache
            _staticCacheManager.RemoveByPrefix("MelveVo.Articles.");

            //event notification
            _eventPublisher.EntityInserted(articleManufacturer);
        }

        /// <summary>
        /// Updates the article manufacturer
        /// </summary>
        /// <param name="articleManufacturer">Article manufacturer</param>
        public virtual void UpdateArticleManufacturer(ArticleManufacturer articleManufacturer)
        {
            if (articleManufacturer == null)
                throw new ArgumentNullException(nameof(articleManufacturer));

            _articleManufacturerRepository.Update(articleManufacturer);

            //cache
            _staticCacheManager.RemoveByPrefix("MelveVo.Articles.");

            //event notification
            _eventPublisher.EntityUpdated(articleManufacturer);
        }

        #endregion
    }
}
