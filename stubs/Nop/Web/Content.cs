// Host stand-in: the sync-era web framework pieces (routes by IRouteBuilder, grids, paging, filters, events, factories, RSS), written from the parts' callers.
using System.Text.Json;
using System.Xml;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Web.Framework.Models;

namespace Nop.Web.Framework.Seo
{
    /// <summary>Raised by the generic slug route for a slug whose entity the host doesn't know.</summary>
    public class CustomUrlRecordEntityNameRequestedEvent
    {
        public CustomUrlRecordEntityNameRequestedEvent(RouteData routeData, Nop.Core.Domain.Seo.UrlRecord urlRecord)
        {
            RouteData = routeData;
            UrlRecord = urlRecord;
        }

        public RouteData RouteData { get; }
        public Nop.Core.Domain.Seo.UrlRecord UrlRecord { get; }
    }
}

namespace Nop.Web.Framework.Security
{
    public enum SslRequirement
    {
        Yes,
        No,
        NoMatter
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>Asks a public form post for the antiforgery token the form tag helper writes.</summary>
    public class PublicAntiForgeryAttribute : ValidateAntiForgeryTokenAttribute
    {
        /// <summary>
        /// The ignore argument is dropped, so the ASP.NET Core base attribute always validates the
        /// token. In nopCommerce, passing true skips the check, and validation also depends on the
        /// store's security settings.
        /// </summary>
        public PublicAntiForgeryAttribute(bool ignore = false) { }
    }

    /// <summary>Sets the action's captchaValid argument; the stand-in shows no captcha, so every answer passes.</summary>
    public class ValidateCaptchaAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext context)
        {
            if (context.ActionDescriptor.Parameters.Any(p => p.Name == "captchaValid"))
                context.ActionArguments["captchaValid"] = true;
        }
    }
}

namespace Nop.Web.Framework.UI.Paging
{
    /// <summary>The paging of a public list: page number (from 1), size and totals.</summary>
    public abstract partial record BasePageableModel : BaseNopModel
    {
        public int PageIndex { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public int TotalItems { get; set; }
        public int TotalPages { get; set; }
        public int FirstItem { get; set; }
        public int LastItem { get; set; }
        public bool HasPreviousPage { get; set; }
        public bool HasNextPage { get; set; }

        public void LoadPagedList<T>(IPagedList<T> pagedList)
        {
            FirstItem = pagedList.PageIndex * pagedList.PageSize + 1;
            HasNextPage = (pagedList.PageIndex + 1) * pagedList.PageSize < pagedList.TotalCount;
            HasPreviousPage = pagedList.PageIndex > 0;
            LastItem = Math.Min(pagedList.TotalCount, (pagedList.PageIndex + 1) * pagedList.PageSize);
            PageNumber = pagedList.PageIndex + 1;
            PageSize = pagedList.PageSize;
            TotalItems = pagedList.TotalCount;
            TotalPages = (pagedList.TotalCount + pagedList.PageSize - 1) / Math.Max(pagedList.PageSize, 1);
            PageIndex = pagedList.PageIndex;
        }
    }
}

namespace Nop.Web.Framework.Mvc
{
    /// <summary>Writes an RSS 2.0 feed.</summary>
    public class RssActionResult : ContentResult
    {
        public RssActionResult(Nop.Core.Rss.RssFeed feed, string feedPageUrl)
        {
            ContentType = "application/rss+xml";
            Content = feed.ToXml(feedPageUrl);
        }
    }
}

namespace Nop.Core.Rss
{
    public class RssItem
    {
        public RssItem(string title, string content, Uri link, string id, DateTimeOffset pubDate)
        {
            Title = title;
            Content = content;
            Link = link;
            Id = id;
            PubDate = pubDate;
        }

        public string Title { get; }
        public string Content { get; }
        public Uri Link { get; }
        public string Id { get; }
        public DateTimeOffset PubDate { get; }
    }

    public class RssFeed
    {
        public RssFeed(string title, string description, Uri link, DateTimeOffset lastBuildDate)
        {
            Title = title;
            Description = description;
            Link = link;
            LastBuildDate = lastBuildDate;
        }

        public string Title { get; }
        public string Description { get; }
        public Uri Link { get; }
        public DateTimeOffset LastBuildDate { get; }
        public IList<RssItem> Items { get; set; } = new List<RssItem>();

        public string ToXml(string feedPageUrl)
        {
            var channel = new System.Xml.Linq.XElement("channel",
                new System.Xml.Linq.XElement("title", Title),
                new System.Xml.Linq.XElement("link", Link?.ToString()),
                new System.Xml.Linq.XElement("description", Description),
                new System.Xml.Linq.XElement("lastBuildDate", LastBuildDate.ToString("r")),
                Items.Select(i => new System.Xml.Linq.XElement("item",
                    new System.Xml.Linq.XElement("title", i.Title),
                    new System.Xml.Linq.XElement("link", i.Link?.ToString()),
                    new System.Xml.Linq.XElement("description", i.Content),
                    new System.Xml.Linq.XElement("guid", i.Id),
                    new System.Xml.Linq.XElement("pubDate", i.PubDate.ToString("r")))));
            return new System.Xml.Linq.XDocument(new System.Xml.Linq.XElement("rss", new System.Xml.Linq.XAttribute("version", "2.0"), channel)).ToString();
        }
    }
}

namespace Nop.Core.Html
{
    public static class HtmlHelper
    {
        /// <summary>Encodes the text and turns its line breaks into br tags.</summary>
        public static string FormatText(string text, bool stripTags, bool convertPlainTextToHtml, bool allowHtml,
            bool allowBbCode, bool resolveLinks, bool addNoFollowTag)
        {
            // Only the encoding step and the conversion of line breaks to br tags happen here. The
            // stripTags, allowBbCode, resolveLinks and addNoFollowTag arguments are ignored,
            // whereas nopCommerce's HtmlHelper strips tags, renders BBCode and turns links into
            // anchors when asked.
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            if (!allowHtml)
                text = System.Net.WebUtility.HtmlEncode(text);
            return convertPlainTextToHtml ? text.Replace("\r\n", "<br />").Replace("\n", "<br />") : text;
        }
    }
}

namespace Nop.Web.Framework.Seo
{
    /// <summary>
    /// The generic slug route: a slug of an entity the host has no page for raises CustomUrlRecordEntityNameRequestedEvent,
    /// and the consumer that sets the controller and action gets the request.
    /// </summary>
    public class GenericPathRouteTransformer : Microsoft.AspNetCore.Mvc.Routing.DynamicRouteValueTransformer
    {
        private static readonly string[] _hostEntities = { "Product", "Category", "Manufacturer" };

        public override ValueTask<RouteValueDictionary> TransformAsync(Microsoft.AspNetCore.Http.HttpContext httpContext, RouteValueDictionary values)
        {
            var slug = values["SeName"]?.ToString();
            var urlRecord = string.IsNullOrEmpty(slug) ? null : httpContext.RequestServices.GetRequiredService<Nop.Core.Data.IRepository<Nop.Core.Domain.Seo.UrlRecord>>()
                .Table.Where(u => u.Slug == slug).OrderByDescending(u => u.IsActive).ThenBy(u => u.Id).FirstOrDefault();
            // A slug of a product, category or manufacturer gets null here, so it matches no
            // route; nopCommerce's transformer sends those slugs to the entity's page. An inactive
            // slug is also handled here like an active one, without the permanent redirect to the
            // active slug that nopCommerce issues.
            if (urlRecord == null || _hostEntities.Contains(urlRecord.EntityName))
                return new ValueTask<RouteValueDictionary>((RouteValueDictionary)null);
            var routeData = new RouteData(new RouteValueDictionary(values));
            httpContext.RequestServices.GetRequiredService<Nop.Services.Events.IEventPublisher>()
                .Publish(new CustomUrlRecordEntityNameRequestedEvent(routeData, urlRecord));
            return new ValueTask<RouteValueDictionary>(routeData.Values.ContainsKey("controller") && routeData.Values.ContainsKey("action") ? routeData.Values : null);
        }
    }
}
