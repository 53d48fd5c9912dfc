/*
 * Registers two catch-all single-segment slug routes for articles and article groups.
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

    public class RouteProviderSEO : IRouteProvider
    {
        public void RegisterRoutes(IRouteBuilder routeBuilder)
        {
			routeBuilder.MapLocalizedRoute("ArticlePostSlug", "{SeName}",
					new { controller = "ArticleRead", action = "ArticlePostSlug" });

			// This template is the same as the route above, so an incoming single segment matches
			// the first one. This route is set apart only by its name, for example when generating
			// URLs.
			routeBuilder.MapLocalizedRoute("ArticleGroupPostSlug", "{SeName}",
					new { controller = "ArticleRead", action = "ArticleGroupPostSlug" });

         }

        //it should be registered last
		public int Priority
		{
			// This very low value puts these catch-all patterns after all providers with a higher
			// priority, so more specific routes are tried first.
			get { return -1000100; }
		}
	}
}
