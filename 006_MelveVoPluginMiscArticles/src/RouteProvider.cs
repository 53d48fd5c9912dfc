/*
 * Maps the plugin's fixed article URLs to actions on the ArticleRead controller, using localized
 * routes. The list, search and RSS paths sit under "articles/", and the tag and redirect paths sit
 * under "article/" and "articlegroup/".
 */
namespace MelveVo.Plugin.Misc.Articles
{
    #region using

    using Microsoft.AspNetCore.Routing;
    using Microsoft.Extensions.Logging;
    using Nop.Core;
    using Nop.Core.Domain.Localization;
    using Nop.Services.Configuration;
    using Nop.Services.Helpers;
    using Nop.Services.Localization;
    using Nop.Web.Framework.Localization;
	using Nop.Web.Framework.Mvc.Routing;
    #endregion

    public class RouteProvider : IRouteProvider
    {
        public void RegisterRoutes(IRouteBuilder routeBuilder)
        {
			routeBuilder.MapLocalizedRoute("ArticleSearch", "articles/search/",
							new { controller = "ArticleRead", action = "Search" });

			// The articlegroupId default of 0 lets "articles/" reach List without a group id in
			// the path.
			routeBuilder.MapLocalizedRoute("ArticlesHome", "articles/",
							new { controller = "ArticleRead", action = "List", articlegroupId = 0 });

			// min(0) only matches integers of 0 or more, so "articles/rss/-1" or "articles/rss/en"
			// does not match.
			routeBuilder.MapLocalizedRoute("ArticleRSS", "articles/rss/{languageId:min(0)}",
							new { controller = "ArticleRead", action = "ListRss" });

			routeBuilder.MapLocalizedRoute("Articles", "articles/{action}/{articlegroupId:min(0)}",
							new { controller = "ArticleRead", action = "List" });

			routeBuilder.MapLocalizedRoute("ArticleByTag", "article/tag/{tag}",
				 new { controller = "ArticleRead", action = "ArticleByTag" });

			// These prefixed slug paths go to redirect actions and not straight to the page
			// actions.
			routeBuilder.MapLocalizedRoute("ArticlePostOld", "article/{SeName}",
				 new { controller = "ArticleRead", action = "RedirectArticle" });

			routeBuilder.MapLocalizedRoute("ArticleGroupPostOld", "articlegroup/{SeName}",
				 new { controller = "ArticleRead", action = "RedirectArticleGroup" });
		}

        /// <summary>
        /// Route providers are registered by descending Priority, so these routes come after
        /// providers with priority 0 or higher.
        /// </summary>
        public int Priority
        {
            get { return -1; }
        }
    }
}
