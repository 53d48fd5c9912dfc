/*
 * Holds the plugin's configuration as plain get/set properties with no defaults or checks, loaded
 * and saved as an ISettings class. Until values are stored, int properties read as 0, bool as
 * false and string as null.
 */
namespace MelveVo.Plugin.Misc.Articles
{
	using Nop.Core.Configuration;

	public class ArticlesSettings : ISettings
	{
		/// <summary>
		/// Each property name is part of the key its value is stored under, so renaming one,
		/// including this lowercase one, leaves its saved value behind.
		/// </summary>
		public bool showDebugInfo { get; set; }
		public string SerialNumber { get; set; }
		public int PageSize { get; set; }
		public int CharsInSmallDescription { get; set; }
		public int ArticleThumbPictureSize { get; set; }
		//articles on category page
		public bool ShowArticleGroupArticleNumber { get; set; }
		/// <summary>
		/// Used with ShowArticleGroupArticleNumber; the count may also include articles in
		/// subgroups.
		/// </summary>
		public bool ShowGroupArticleNumberIncludingSubgroups { get; set; }

		//Widget
		public bool ArticleMenuEnabled { get; set; }
		//articles on product page
		public int ArticlePageProductsPerPage { get; set; }
		/// <summary>
		/// This and ArticlePageProductsPerPage above are separate page sizes for the two sides of
		/// the article–product relation.
		/// </summary>
		public int ProductPageArticlesPerPage { get; set; }

		public bool Enabled { get; set; }

		//search
		public int ArticleSearchTermMinimumLength { get; set; }
		/// <summary>
		/// ArticleSearchTermMinimumLength above is the shortest search term accepted; this is the
		/// page size for search results.
		/// </summary>
		public int SearchPageArticlesPerPage { get; set; }

		//version check
		public int Version { get; set; }

		public bool AllowArticleSorting { get; set; }

		public bool SearchInArticleBodyByDefault { get; set; }

		public bool ShowArticleOnHomePage { get; set; }
		public int HomePageArticlesPerPage { get; set; }
		public bool EnablePagerOfArticlesOnHomePage { get; set; }

		public bool OpenGraphMetaTags { get; set; }
		/// <summary>
		/// Only relevant when OpenGraphMetaTags is true.
		/// </summary>
		public string OpenGraphMetaTags_Facebook_appId { get; set; }
		public string OpenGraphMetaTags_Facebook_admins { get; set; }
		public string OpenGraphMetaTags_Vk_appId { get; set; }
		public bool TwitterMetaTags { get; set; }

		public bool BreadcrumbEnabled { get; set; }

		public bool ShowArticlesInArticleGroupNavigation { get; set; }

		public bool Newsline_Enable { get; set; }
		/// <summary>
		/// The widget zone name where the newsline is shown; the Newsline_ values act as a separate
		/// set from the general list settings.
		/// </summary>
		public string Newsline_WidgetZone { get; set; }
		public int Newsline_PageSize { get; set; }
		public int Newsline_CharsInSmallDescription { get; set; }
		public int Newsline_ArticleThumbPictureSize { get; set; }

		/// <summary>
		/// Layout flags for the article group tree and header.
		/// </summary>
		public bool EachRootCategoryHasPersonalTree { get; set; }
		public bool UseRootGroupAsAHeader { get; set; }
		public bool ShowHeaderRssUrl { get; set; }
		public int NumberOfTags { get; set; }
		public bool AllowNotRegisteredUsersToLeaveComments { get; set; }
		public bool NotifyAboutNewBlogComments { get; set; }
	}
}
