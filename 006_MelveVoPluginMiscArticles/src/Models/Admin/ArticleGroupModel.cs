/*
 * Admin edit model for an article group: default-language fields, per-language translations,
 * parent group choice, publishing and ordering, plus access control by customer role and store
 * mapping. Each selection pairs a list of chosen ids with a list of SelectListItem options for the
 * view. The constructor creates every one of these lists empty, so views and model binding never
 * meet a null collection. Two nested records serve the group's article list: one row per linked
 * article, and a small form for picking articles to add.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.Articles.Models.Admin
{
    public record ArticleGroupModel : BaseNopEntityModel, ILocalizedModel<ArticleGroupLocalizedModel>
    {
        /// <summary>
        /// Options and selections start empty, so a freshly created model renders with nothing
        /// chosen and no options until they are filled.
        /// </summary>
        public ArticleGroupModel()
        {
            Locales = new List<ArticleGroupLocalizedModel>();

            AvailableGroups = new List<SelectListItem>();

            SelectedCustomerRoleIds = new List<int>();
            AvailableCustomerRoles = new List<SelectListItem>();
            SelectedStoreIds = new List<int>();
            AvailableStores = new List<SelectListItem>();
        }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.ArticleGroup.Fields.Name")]
        public string Name { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.ArticleGroup.Fields.MetaKeywords")]
        public string MetaKeywords { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.ArticleGroup.Fields.MetaDescription")]
        public string MetaDescription { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.ArticleGroup.Fields.MetaTitle")]
        public string MetaTitle { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.ArticleGroup.Fields.SeName")]
        public string SeName { get; set; }

        /// <summary>
        /// Options for the parent drop-down; ParentGroupId holds the value of the chosen item.
        /// </summary>
        public IList<SelectListItem> AvailableGroups { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.ArticleGroup.Fields.Parent")]
        public int ParentGroupId { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Published")]
        public bool Published { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.DisplayOrder")]
        public int DisplayOrder { get; set; }


        /// <summary>
        /// One entry per language, as ILocalizedModel requires; each carries its own LanguageId.
        /// </summary>
        public IList<ArticleGroupLocalizedModel> Locales { get; set; }

        public string Breadcrumb { get; set; }

        public string PathView { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.ArticleGroup.Fields.Description")]
        public string Description { get; set; }
        #region Access control list

        /// <summary>
        /// Ids ticked in the MultiSelect editor, matched against the values in
        /// AvailableCustomerRoles.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.ArticleGroup.Fields.AclCustomerRoles")]
        [UIHint("MultiSelect")]
        public IList<int> SelectedCustomerRoleIds { get; set; }

        public IList<SelectListItem> AvailableCustomerRoles { get; set; }

        #endregion

        #region Store mapping

        /// <summary>
        /// Same id-plus-options pairing as the role list, with AvailableStores supplying the
        /// choices.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.ArticleGroup.Fields.LimitedToStores")]
        [UIHint("MultiSelect")]
        public IList<int> SelectedStoreIds { get; set; }

        public IList<SelectListItem> AvailableStores { get; set; }

        #endregion

        #region Nested Classes

        /// <summary>
        /// One row of the group's article grid, joining a group id and an article id with the
        /// article's title and published state.
        /// </summary>
        public record GroupArticleModel : BaseNopEntityModel
        {
            public int GroupId { get; set; }

            public int ArticleId { get; set; }

            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.ArticleGroup.Fields.ArticleTitle")]
            public string ArticleTitle { get; set; }

            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Published")]
            public bool Published { get; set; }

            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.DisplayOrder")]
            public int DisplayOrder1 { get; set; }
        }
        /// <summary>
        /// Input for adding articles to a group: a title filter for finding candidates and the
        /// article ids picked for GroupId.
        /// </summary>
        public record AddGroupArticleModel : BaseNopModel
        {
            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.List.SearchArticleTitle")]
            public string SearchArticleTitle { get; set; }

            public int GroupId { get; set; }
            public int[] SelectedArticleIds { get; set; }
        }

        #endregion

    }
}
