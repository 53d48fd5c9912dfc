/*
 * Handles the event raised when a URL record's entity name must be turned into a route. For
 * article and article group records it fills the route data with the ArticleRead controller, a
 * slug action, the entity id and the slug. Records for any other entity are left unchanged for
 * other consumers. It returns early on a null event, URL record or route data.
 */
namespace MelveVo.Plugin.Misc.Articles
{
    using Microsoft.AspNetCore.Routing;
    using Nop.Services.Events;
    using Nop.Web.Framework.Seo;
    using Nop.Services.Seo;

    public class CustomUrlRecordEntityEventConsumer:IConsumer<CustomUrlRecordEntityNameRequestedEvent>
	{
		public void HandleEvent(CustomUrlRecordEntityNameRequestedEvent eventMessage)
		{
			if (eventMessage == null)
				return;

			var urlRecord = eventMessage.UrlRecord;
			var routeData = eventMessage.RouteData;

			if (urlRecord == null)
				return;

			if (routeData == null)
				return;

			// Lowercasing makes the match case-insensitive, so "Article" and "ARTICLE" both take
			// the first case.
			switch (urlRecord.EntityName.ToLowerInvariant())
			{
				case "article":
					routeData.Values["controller"] = "ArticleRead";
					routeData.Values["action"] = "ArticlePostSlug";
					// The id key differs per entity ("articleId" or "articlegroupId") to match the
					// action's parameter name.
					routeData.Values["articleId"] = urlRecord.EntityId;
					routeData.Values["SeName"] = urlRecord.Slug;
					break;

				case "articlegroup":
					routeData.Values["controller"] = "ArticleRead";
					routeData.Values["action"] = "ArticleGroupPostSlug";
					routeData.Values["articlegroupId"] = urlRecord.EntityId;
					routeData.Values["SeName"] = urlRecord.Slug;
					break;
			}
		}
	}
}
