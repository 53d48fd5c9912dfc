/*
 * Admin form model for the articles plugin settings, grouped into regions for listing, paging,
 * search, homepage, meta tags, navigation, newsline, tags and comments. It implements
 * ISettingsModel, which lets nopCommerce settings pages edit it per store.
 * ActiveStoreScopeConfiguration holds the chosen store scope, and most settings have a bool
 * partner named with the _OverrideForStore suffix. The model only holds values and has no methods
 * or validation of its own.
 */
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;
using Nop.Web.Framework;

namespace MelveVo.Plugin.Misc.Articles.Models.Admin
{
    public record ArticlesSettingsModel : BaseNopModel, ISettingsModel
    {
        #region Common
        /// <summary>
        /// Id of the store whose settings are being edited; in nopCommerce's store-scope convention
        /// 0 stands for all stores, and the _OverrideForStore flags only mean something when a
        /// single store is chosen.
        /// </summary>
        public int ActiveStoreScopeConfiguration { get; set; }

        /// <summary>
        /// Every resource key here is Admin.MelveVo.Plugin.Misc.ArticlesSettings followed by the
        /// exact property name, so this key keeps the lower-case s. Renaming a property without
        /// changing its key leaves the label pointing at the old resource.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.showDebugInfo")]
        public bool showDebugInfo { get; set; }


        /// <summary>
        /// Like showDebugInfo above, this has no _OverrideForStore partner, so the form carries one
        /// value for it whatever store scope is chosen.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.SerialNumber")]
        public string SerialNumber { get; set; }
        #endregion

        #region Page size
		/// <summary>
		/// Nothing in this model limits this or the other int settings, so the model itself accepts
		/// zero or negative values.
		/// </summary>
		[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.PageSize")]
		public int PageSize { get; set; }
		/// <summary>
		/// This flag is linked to PageSize only by its name. When true, the value is meant for the
		/// active store rather than shared by all stores, so keep both names in step if either is
		/// renamed.
		/// </summary>
		public bool PageSize_OverrideForStore { get; set; }
        #endregion

        #region Article Thumb Picture size
		/// <summary>
		/// This listing thumb size is separate from Newsline_ArticleThumbPictureSize further down;
		/// changing one does not change the other.
		/// </summary>
		[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.ArticleThumbPictureSize")]
		public int ArticleThumbPictureSize { get; set; }
		public bool ArticleThumbPictureSize_OverrideForStore { get; set; }
        #endregion

        #region Chars in small description
        /// <summary>
        /// Main-listing description length, separate from Newsline_CharsInSmallDescription in the
        /// newsline region.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.CharsInSmallDescription")]
        public int CharsInSmallDescription { get; set; }
        public bool CharsInSmallDescription_OverrideForStore { get; set; }
        #endregion

        #region Article number
		[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.ShowArticleGroupArticleNumber")]
		public bool ShowArticleGroupArticleNumber { get; set; }
		public bool ShowArticleGroupArticleNumber_OverrideForStore { get; set; }
        #endregion

        #region Including subgroup's Article num.
		/// <summary>
		/// A separate setting from ShowArticleGroupArticleNumber above, with its own override flag;
		/// the model does not link the two values.
		/// </summary>
		[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.ShowGroupArticleNumberIncludingSubgroups")]
		public bool ShowGroupArticleNumberIncludingSubgroups { get; set; }
		public bool ShowGroupArticleNumberIncludingSubgroups_OverrideForStore { get; set; }
        #endregion

        #region Enable Article menu
		[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.ArticleMenuEnabled")]
		public bool ArticleMenuEnabled { get; set; }
		public bool ArticleMenuEnabled_OverrideForStore { get; set; }
        #endregion

        #region Products page size
		[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.ArticlePageProductsPerPage")]
		public int ArticlePageProductsPerPage { get; set; }
		public bool ArticlePageProductsPerPage_OverrideForStore { get; set; }
        #endregion
        #region ArticlesPerPage
		/// <summary>
		/// This region has the same name as the search region further down, but the two hold
		/// different settings.
		/// </summary>
		[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.ProductPageArticlesPerPage")]
		public int ProductPageArticlesPerPage { get; set; }
		public bool ProductPageArticlesPerPage_OverrideForStore { get; set; }
        #endregion
        #region Enabled
		[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.Enabled")]
		public bool Enabled { get; set; }
		public bool Enabled_OverrideForStore { get; set; }
        #endregion
        #region ArticlesPerPage
		/// <summary>
		/// Both search settings are declared first and their two override flags follow together. In
		/// the other regions each flag sits right below its own setting.
		/// </summary>
		[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.SearchPageArticlesPerPage")]
		public int SearchPageArticlesPerPage { get; set; }

		[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.ArticleSearchTermMinimumLength")]
        public int ArticleSearchTermMinimumLength { get; set; }
		public bool SearchPageArticlesPerPage_OverrideForStore { get; set; }
		public bool ArticleSearchTermMinimumLength_OverrideForStore { get; set; }
        #endregion
        #region Store Url
		/// <summary>
		/// A plain string with no override flag, so the model keeps one value for all stores.
		/// </summary>
		[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.StoreUrl")]
        public string StoreUrl { get; set; }
        #endregion
        #region Is Registed
        /// <summary>
        /// Has neither a display-name attribute nor an override flag, so no localized label is
        /// declared for it and the model keeps no per-store value for it.
        /// </summary>
        public bool IsRegisted { get; set; }
        #endregion
        #region Sorting
		 /// <summary>
		 /// This region is indented one space more than its neighbours; the extra space has no
		 /// effect on the code.
		 /// </summary>
		 [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.AllowArticleSorting")]
		 public bool AllowArticleSorting { get; set; }
		 public bool AllowArticleSorting_OverrideForStore { get; set; }
        #endregion
        #region Search in article body by default
		[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.SearchInArticleBodyByDefault")]
		public bool SearchInArticleBodyByDefault { get; set; }
		public bool SearchInArticleBodyByDefault_OverrideForStore { get; set; }
        #endregion
        #region Article on homepage
		[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.ShowArticleOnHomePage")]
		public bool ShowArticleOnHomePage { get; set; }
		public bool ShowArticleOnHomePage_OverrideForStore { get; set; }
		#endregion
		#region Article page size
		[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.HomePageArticlesPerPage")]
		public int HomePageArticlesPerPage { get; set; }
		public bool HomePageArticlesPerPage_OverrideForStore { get; set; }
        #endregion
        #region Pager of articles on homepage
		[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.EnablePagerOfArticlesOnHomePage")]
		public bool EnablePagerOfArticlesOnHomePage { get; set; }
		public bool EnablePagerOfArticlesOnHomePage_OverrideForStore { get; set; }
        #endregion
        #region Meta options
		/// <summary>
		/// The Open Graph switch and the app id and admins strings below each have their own
		/// override flag. A store can therefore override one of these values and still inherit the
		/// others.
		/// </summary>
		[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.OpenGraphMetaTags")]
		public bool OpenGraphMetaTags { get; set; }
		public bool OpenGraphMetaTags_OverrideForStore { get; set; }

		[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.OpenGraphMetaTags_Facebook_appId")]
		public string OpenGraphMetaTags_Facebook_appId { get; set; }
		public bool OpenGraphMetaTags_Facebook_appId_OverrideForStore { get; set; }

		[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.OpenGraphMetaTags_Facebook_admins")]
		public string OpenGraphMetaTags_Facebook_admins { get; set; }
		public bool OpenGraphMetaTags_Facebook_admins_OverrideForStore { get; set; }

		[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.OpenGraphMetaTags_Vk_appId")]
		public string OpenGraphMetaTags_Vk_appId { get; set; }
		public bool OpenGraphMetaTags_Vk_appId_OverrideForStore { get; set; }

		/// <summary>
		/// A separate switch from OpenGraphMetaTags, with its own flag, so the two tag sets can be
		/// turned on independently.
		/// </summary>
		[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.TwitterMetaTags")]
		public bool TwitterMetaTags { get; set; }
		public bool TwitterMetaTags_OverrideForStore { get; set; }
        #endregion
        #region BreadcrumbEnabled
		[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.BreadcrumbEnabled")]
		public bool BreadcrumbEnabled { get; set; }
		public bool BreadcrumbEnabled_OverrideForStore { get; set; }
        #endregion
        #region Include articles in navigation
		[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.ShowArticlesInArticleGroupNavigation")]
		public bool ShowArticlesInArticleGroupNavigation { get; set; }
		public bool ShowArticlesInArticleGroupNavigation_OverrideForStore { get; set; }
        #endregion
        #region Newsline
		/// <summary>
		/// The newsline has its own page size, description length and thumb size, separate from the
		/// main listing settings above. Newsline_WidgetZone is a free string, and nothing in this
		/// model checks it against known zones.
		/// </summary>
		[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.Newsline_Enable")]
		public bool Newsline_Enable { get; set; }
		public bool Newsline_Enable_OverrideForStore { get; set; }

		[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.Newsline_WidgetZone")]
		public string Newsline_WidgetZone { get; set; }
		public bool Newsline_WidgetZone_OverrideForStore { get; set; }

		[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.Newsline_PageSize")]
		public int Newsline_PageSize { get; set; }
		public bool Newsline_PageSize_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.Newsline_CharsInSmallDescription")]
        public int Newsline_CharsInSmallDescription { get; set; }
		public bool Newsline_CharsInSmallDescription_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.Newsline_ArticleThumbPictureSize")]
        public int Newsline_ArticleThumbPictureSize { get; set; }
		public bool Newsline_ArticleThumbPictureSize_OverrideForStore { get; set; }
        #endregion
        #region EachRootCategoryHasPersonalTree
		[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.EachRootCategoryHasPersonalTree")]
		public bool EachRootCategoryHasPersonalTree { get; set; }
		public bool EachRootCategoryHasPersonalTree_OverrideForStore { get; set; }
        #endregion
        #region UseRootGroupAsAHeader
		[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.UseRootGroupAsAHeader")]
		public bool UseRootGroupAsAHeader { get; set; }
		public bool UseRootGroupAsAHeader_OverrideForStore { get; set; }
        #endregion
        #region ShowHeaderRssUrl
		[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.ShowHeaderRssUrl")]
		public bool ShowHeaderRssUrl { get; set; }
		public bool ShowHeaderRssUrl_OverrideForStore { get; set; }
        #endregion

        #region Tags
		/// <summary>
		/// An int with no bounds in this model, like the other counts here.
		/// </summary>
		[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.NumberOfTags")]
		public int NumberOfTags { get; set; }
		public bool NumberOfTags_OverrideForStore { get; set; }
        #endregion
	    #region Comments

        /// <summary>
        /// The two comment settings each carry their own override flag, so a store can change one
        /// without the other.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.AllowNotRegisteredUsersToLeaveComments")]
	    public bool AllowNotRegisteredUsersToLeaveComments { get; set; }
	    public bool AllowNotRegisteredUsersToLeaveComments_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ArticlesSettings.NotifyAboutNewBlogComments")]
        public bool NotifyAboutNewBlogComments { get; set; }
        public bool NotifyAboutNewBlogComments_OverrideForStore { get; set; }
        #endregion


    }
}
