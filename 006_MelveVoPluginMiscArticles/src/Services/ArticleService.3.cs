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

            k.Update(article);

            //cache
            s.RemoveByPrefix(b);
            t.RemoveByPrefix("MelveVo.Articles.");

            //event notification
            r.EntityUpdated(article);
        }

        /// <summary>
        /// Deletes a article
        /// </summary>
        /// <param name="article">Article</param>
        public virtual void DeleteArticle(Article article)
        {
            if (article == null)
                throw new ArgumentNullException(nameof(article));

            k.Delete(article);

            //cache
            s.RemoveByPrefix(b);
            t.RemoveByPrefix("MelveVo.Nop.");

            //event notification
            r.EntityDeleted(article);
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

            var query = n.Table.Where(pm => pm.ArticleId == articleId);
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

            return n.GetById(productarticleId);
        }

        /// <summary>
        /// Deletes a article
        /// </summary>
        /// <param name="articleproduct">PArticle</param>
        public virtual void DeleteArticleProduct(ArticleProduct articleproduct)
        {
            if (articleproduct == null)
                throw new ArgumentNullException(nameof(articleproduct));

            n.Delete(articleproduct);

            //cache
            t.RemoveByPrefix("Nop.productswithoutdiscounts:");

            //event notification
            r.EntityDeleted(articleproduct);
        }

        /// <summary>
        /// Inserts a product article
        /// </summary>
        /// <param name="articleproduct">Product Article</param>
        public virtual void InsertArticleProduct(ArticleProduct articleproduct)
        {
            if (articleproduct == null)
                throw new ArgumentNullException(nameof(articleproduct));

            n.Insert(articleproduct);

            //cache
            t.RemoveByPrefix("Nop.productswithoutdiscounts:");

            //event notification
            r.EntityInserted(articleproduct);
        }

        /// <summary>
        /// Updates the product article
        /// </summary>
        /// <param name="articleproduct">Product Article</param>
        public virtual void UpdateArticleProduct(ArticleProduct articleproduct)
        {
            if (articleproduct == null)
                throw new ArgumentNullException(nameof(articleproduct));

            n.Update(articleproduct);

            //cache
            t.RemoveByPrefix("MelveVo.Nop.");

            //event notification
            r.EntityUpdated(articleproduct);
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

            var query = o.Table.Where(pm => pm.ArticleId == articleId);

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

            return o.GetById(articlecategoryId);
        }

        /// <summary>
        /// Deletes a article category manufacturer
        /// </summary>
        /// <param name="articlecategory">Article category</param>
        public virtual void DeleteArticleCategory(ArticleCategory articlecategory)
        {
            if (articlecategory == null)
                throw new ArgumentNullException(nameof(articlecategory));

            o.Delete(articlecategory);

            //cache
            t.RemoveByPrefix("MelveVo.Nop.");

            //event notification
            r.EntityDeleted(articlecategory);
        }

        /// <summary>
        /// Inserts a article category
        /// </summary>
        /// <param name="articlecategory">Article category</param>
        public virtual void InsertArticleCategory(ArticleCategory articlecategory)
        {
            if (articlecategory == null)
                throw new ArgumentNullException(nameof(articlecategory));

            o.Insert(articlecategory);

            //cache
            t.RemoveByPrefix("MelveVo.Nop.");

            //event notification
            r.EntityInserted(articlecategory);
        }

        /// <summary>
        /// Updates the article category
        /// </summary>
        /// <param name="articlecategory">Article category</param>
        public virtual void UpdateArticleCategory(ArticleCategory articlecategory)
        {
            if (articlecategory == null)
                throw new ArgumentNullException(nameof(articlecategory));

            o.Update(articlecategory);

            //cache
            t.RemoveByPrefix("MelveVo.Nop.");

            //event notification
            r.EntityUpdated(articlecategory);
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

            var query = p.Table.Where(pm => pm.ArticleId == articleId);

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

            return p.GetById(articleManufacturerId);
        }

        /// <summary>
        /// Deletes a article manufacturer
        /// </summary>
        /// <param name="articleManufacturer">Article manufacturer</param>
        public virtual void DeleteArticleManufacturer(ArticleManufacturer articleManufacturer)
        {
            if (articleManufacturer == null)
                throw new ArgumentNullException(nameof(articleManufacturer));

            p.Delete(articleManufacturer);

            //cache
            t.RemoveByPrefix("MelveVo.Nop.");

            //event notification
            r.EntityDeleted(articleManufacturer);
        }

        /// <summary>
        /// Inserts a article manufacturer
        /// </summary>
        /// <param name="articleManufacturer">Article manufacturer</param>
        public virtual void InsertArticleManufacturer(ArticleManufacturer articleManufacturer)
        {
            if (articleManufacturer == null)
                throw new ArgumentNullException(nameof(articleManufacturer));

            p.Insert(articleManufacturer);

            //cache
            t.RemoveByPrefix("MelveVo.Nop.");

            //event notification
            r.EntityInserted(articleManufacturer);
        }

        /// <summary>
        /// Updates the article manufacturer
        /// </summary>
        /// <param name="articleManufacturer">Article manufacturer</param>
        public virtual void UpdateArticleManufacturer(ArticleManufacturer articleManufacturer)
        {
            if (articleManufacturer == null)
                throw new ArgumentNullException(nameof(articleManufacturer));

            p.Update(articleManufacturer);

            //cache
            t.RemoveByPrefix("MelveVo.Nop.");

            //event notification
            r.EntityUpdated(articleManufacturer);
        }

        #endregion
    }
}
