/*
 * Carries an article's editable data between the admin controller and its views: content, picture,
 * SEO fields, publishing flags, template, customer-role and store limits, and per-language texts
 * in Locales. Each choice field comes in a pair. An Available… list of SelectListItem supplies the
 * options to render, and a Selected… id list or single id is filled by model binding on post.
 * Nested records shape the rows and pickers that link articles to products, categories,
 * manufacturers, groups and other entities, and the list of article comments.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MelveVo.Plugin.Misc.Articles.Models.Admin
{
    /// <summary>
    /// Represents an article model
    /// </summary>
    public record ArticleModel : BaseNopEntityModel, ILocalizedModel<ArticleLocalizedModel>
    {
        #region Ctor

        /// <summary>
        /// Starts list properties empty so views can enumerate them before anything is loaded.
        /// Comments is not created here and stays null until assigned.
        /// </summary>
        public ArticleModel()
        {
            Locales = new List<ArticleLocalizedModel>();
            AvailableArticleTemplates = new List<SelectListItem>();
            SelectedCustomerRoleIds = new List<int>();
            AvailableCustomerRoles = new List<SelectListItem>();
            SelectedStoreIds = new List<int>();
            AvailableStores = new List<SelectListItem>();
        }

        #endregion

        #region Properties

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Article.Fields.Title")]
        public string Title { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Article.Fields.Author")]
        public string Author { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Article.Fields.Body")]
        public string Body { get; set; }

        /// <summary>
        /// UIHint picks the "Picture" editor template. The value stored is the id of a picture
        /// record, not the image itself.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Article.Fields.Picture")]
        [UIHint("Picture")]
        public int PictureId { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Article.Fields.MetaKeywords")]
        public string MetaKeywords { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Article.Fields.MetaDescription")]
        public string MetaDescription { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Article.Fields.MetaTitle")]
        public string MetaTitle { get; set; }

        /// <summary>
        /// Each language can override this and the meta fields through the ArticleLocalizedModel
        /// entries in Locales.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Article.Fields.SeName")]
        public string SeName { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Published")]
        public bool Published { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Article.Fields.IncludeInSitemap")]
        public bool IncludeInSitemap { get; set; }

        /// <summary>
        /// Bound from a dropdown whose options come from AvailableArticleTemplates. If that list is
        /// empty, the posted id keeps whatever value it already had.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Article.Fields.ArticleTemplate")]
        public int ArticleTemplateId { get; set; }
        public IList<SelectListItem> AvailableArticleTemplates { get; set; }

        /// <summary>
        /// The "MultiSelect" editor template renders AvailableCustomerRoles as options and posts
        /// the chosen role ids back into this list.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Article.Fields.AclCustomerRoles")]
        [UIHint("MultiSelect")]
        public IList<int> SelectedCustomerRoleIds { get; set; }
        public IList<SelectListItem> AvailableCustomerRoles { get; set; }

        /// <summary>
        /// Works the same way as the role pair above: options come from AvailableStores and the
        /// chosen store ids post back here.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Article.Fields.LimitedToStores")]
        [UIHint("MultiSelect")]
        public IList<int> SelectedStoreIds { get; set; }
        public IList<SelectListItem> AvailableStores { get; set; }


        /// <summary>
        /// Unlike the fields around it, this has no display-name attribute, so it carries data
        /// without a labeled editor.
        /// </summary>
        public string Stores { get; set; }

        public string PathView { get; set; }

        /// <summary>
        /// Required by ILocalizedModel. Each entry's LanguageId says which language its texts
        /// belong to.
        /// </summary>
        public IList<ArticleLocalizedModel> Locales { get; set; }

        /// <summary>
        /// These three counts have no display-name attribute, so nothing binds them as labeled
        /// inputs.
        /// </summary>
        public int NumberOfAvailableCategories { get; set; }

        public int NumberOfAvailableManufacturers { get; set; }

        public int NumberOfAvailableGroups { get; set; }

        /// <summary>
        /// The model does no time-zone conversion itself. The value is held exactly as it was set
        /// or bound.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Article.Fields.DateUtc")]
        public DateTime DateUtc { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Article.Fields.AllowComments")]
        public bool AllowComments { get; set; }

        /// <summary>
        /// A plain count, kept separately from the Comments list, which may be null.
        /// </summary>
        public int NumberOfComments { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Article.Fields.Tags")]
        public string Tags { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Article.Fields.ShowOnHomePage")]
        public bool ShowOnHomePage { get; set; }

        public IList<ArticleCommentModel> Comments { get; set; }


        #endregion

        #region Nested classes

        /// <summary>
        /// One row in an article's linked-product list. ArticleId and ProductId are the two ends of
        /// the link. ProductName and the flags are there for display, and the Id inherited from
        /// BaseNopEntityModel identifies the row itself.
        /// </summary>
        public record ArticleProductModel : BaseNopEntityModel
        {
            public int ArticleId { get; set; }

            public int ProductId { get; set; }

            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.DisplayOrder")]
            public int DisplayOrder1 { get; set; }

            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.ArticleProduct.Fields.ProductName")]
            public string ProductName { get; set; }

            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Published")]
            public bool Published { get; set; }

            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Deleted")]
            public bool Deleted { get; set; }
        }

        /// <summary>
        /// Backs the picker that searches products to link to ArticleId. The Search… fields are the
        /// filters, and each Available… list fills the matching dropdown.
        /// </summary>
        public record AddArticleProductModel : BaseNopModel
        {
            /// <summary>
            /// Creates every option list empty so the picker renders even when no options are
            /// loaded.
            /// </summary>
            public AddArticleProductModel()
            {
                AvailableCategories = new List<SelectListItem>();
                AvailableManufacturers = new List<SelectListItem>();
                AvailableStores = new List<SelectListItem>();
                AvailableVendors = new List<SelectListItem>();
                AvailableProductTypes = new List<SelectListItem>();
            }

            /// <summary>
            /// These labels reuse core catalog resource keys instead of plugin keys.
            /// </summary>
            [NopResourceDisplayName("Admin.Catalog.Products.List.SearchProductName")]
            public string SearchProductName { get; set; }

            [NopResourceDisplayName("Admin.Catalog.Products.List.SearchCategory")]
            public int SearchCategoryId { get; set; }

            [NopResourceDisplayName("Admin.Catalog.Products.List.SearchManufacturer")]
            public int SearchManufacturerId { get; set; }

            [NopResourceDisplayName("Admin.Catalog.Products.List.SearchStore")]
            public int SearchStoreId { get; set; }

            [NopResourceDisplayName("Admin.Catalog.Products.List.SearchVendor")]
            public int SearchVendorId { get; set; }

            [NopResourceDisplayName("Admin.Catalog.Products.List.SearchProductType")]
            public int SearchProductTypeId { get; set; }

            public IList<SelectListItem> AvailableCategories { get; set; }

            public IList<SelectListItem> AvailableManufacturers { get; set; }

            public IList<SelectListItem> AvailableStores { get; set; }

            public IList<SelectListItem> AvailableVendors { get; set; }

            public IList<SelectListItem> AvailableProductTypes { get; set; }

            public int ArticleId { get; set; }

            /// <summary>
            /// Receives the ids of the products chosen in the picker. It is an array, not a list,
            /// and is not initialized, so it is null when nothing is posted.
            /// </summary>
            public int[] SelectedProductIds { get; set; }
        }

        /// <summary>
        /// Backs the opposite picker: choosing articles to attach to some other entity, named by
        /// EntityGroup and identified by EntityId, with results filtered by store and title.
        /// </summary>
        public record AddArticleModel : BaseNopModel
        {
            public AddArticleModel()
            {
                AvailableStores = new List<SelectListItem>();
            }

            [NopResourceDisplayName("Admin.Orders.List.Store")]
            public int SearchStoreId { get; set; }

            public IList<SelectListItem> AvailableStores { get; set; }

            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.List.SearchArticleTitle")]
            public string SearchArticleTitle { get; set; }

            public string EntityGroup { get; set; }

            public int EntityId { get; set; }

            /// <summary>
            /// Null unless the request posts article ids.
            /// </summary>
            public int[] SelectedArticleIds { get; set; }
        }

        /// <summary>
        /// One category linked to an article. CategoryId is the key, and Category is the text shown
        /// in the grid, edited through the plugin's own ArticleCategory editor template.
        /// </summary>
        public record ArticleCategoryModel : BaseNopEntityModel
        {
            public int CategoryId { get; set; }

            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Categories.Fields.Category")]
            [UIHint("MelveVo.Plugin.Misc.Articles.Views.Article.EditorTemplates.ArticleCategory")]
            public string Category { get; set; }

            public int ArticleId { get; set; }

            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.DisplayOrder")]
            public int DisplayOrder2 { get; set; }

            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Published")]
            public bool Published { get; set; }
        }

        /// <summary>
        /// Same shape as the category row, for manufacturers, with the plugin's ArticleManufacturer
        /// editor template on the name column.
        /// </summary>
        public record ArticleManufacturerModel : BaseNopEntityModel
        {
            public int ManufacturerId { get; set; }

            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Manufacturers.Fields.Manufacturer")]
            [UIHint("MelveVo.Plugin.Misc.Articles.Views.Article.EditorTemplates.ArticleManufacturer")]
            public string Manufacturer { get; set; }

            public int ArticleId { get; set; }

            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.DisplayOrder")]
            public int DisplayOrder { set; get; }

            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Published")]
            public bool Published { get; set; }
        }

        /// <summary>
        /// Same shape again for groups. GroupId is the key and Group is the displayed name, edited
        /// through the ArticleGroup template.
        /// </summary>
        public record ArticleGroupModel : BaseNopEntityModel
        {
            public int ArticleId { get; set; }

            public int GroupId { get; set; }

            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.ArticleGroup.Fields.GroupName")]
            [UIHint("MelveVo.Plugin.Misc.Articles.Views.Article.EditorTemplates.ArticleGroup")]
            public string Group { get; set; }

            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Published")]
            public bool Published { get; set; }

            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.DisplayOrder")]
            public int DisplayOrder { set; get; }
        }

        /// <summary>
        /// One comment as listed in the admin. ArticleTitle and CustomerInfo are display text next
        /// to the ArticleId and CustomerId keys.
        /// </summary>
        public record ArticleCommentModel : BaseNopEntityModel
        {
            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Comments.Fields.Article")]
            public int ArticleId { get; set; }

            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Comments.Fields.BlogPost")]
            public string ArticleTitle { get; set; }

            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Comments.Fields.Customer")]
            public int CustomerId { get; set; }

            /// <summary>
            /// Shares its label key with CustomerId, so both columns show the same caption.
            /// </summary>
            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Comments.Fields.Customer")]
            public string CustomerInfo { get; set; }

            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Comments.Fields.Comment")]
            public string Comment { get; set; }

            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Comments.Fields.CreatedOn")]
            public DateTime CreatedOn { get; set; }
        }

        #endregion
    }
}
