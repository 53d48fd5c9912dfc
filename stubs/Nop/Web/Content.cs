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
using Nop.Core;
using Nop.Web.Framework.Models;

namespace Nop.Web.Framework.Mvc.Routing
{
    /// <summary>A part's routes, mapped by descending priority.</summary>
    public interface IRouteProvider
    {
        void RegisterRoutes(IRouteBuilder routeBuilder);
        void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder) => RegisterRoutes(new EndpointRouteBuilderAdapter(endpointRouteBuilder));
        int Priority { get; }
    }

    /// <summary>The legacy route builder over endpoint routing.</summary>
    public class EndpointRouteBuilderAdapter : IRouteBuilder
    {
        public EndpointRouteBuilderAdapter(IEndpointRouteBuilder endpoints) => Endpoints = endpoints;

        public IEndpointRouteBuilder Endpoints { get; }
        public IApplicationBuilder ApplicationBuilder => null;
        public IRouter DefaultHandler { get; set; }
        public IServiceProvider ServiceProvider => Endpoints.ServiceProvider;
        public IList<IRouter> Routes { get; } = new List<IRouter>();
        public IRouter Build() => throw new NotSupportedException();
    }
}

namespace Nop.Web.Framework.Localization
{
    public static class LocalizedRouteExtensions
    {
        public static void MapLocalizedRoute(this IRouteBuilder routeBuilder, string name, string template, object defaults) =>
            ((Nop.Web.Framework.Mvc.Routing.EndpointRouteBuilderAdapter)routeBuilder).Endpoints.MapControllerRoute(name, template, defaults);
    }
}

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

namespace Nop.Web.Framework.Events
{
    /// <summary>Raised while an admin edit page builds its tab strip; consumers add blocks to it.</summary>
    public class AdminTabStripCreated
    {
        public AdminTabStripCreated(IHtmlHelper helper, string tabStripName)
        {
            Helper = helper;
            TabStripName = tabStripName;
        }

        public IHtmlHelper Helper { get; }
        public string TabStripName { get; }
        public IList<IHtmlContent> BlocksToRender { get; } = new List<IHtmlContent>();
    }
}

namespace Nop.Web.Framework.Infrastructure
{
    public static class AdminWidgetZones
    {
        public static string ProductDetailsBlock => "admin_product_details_block";
        public static string CategoryDetailsBlock => "admin_category_details_block";
        public static string ManufacturerDetailsBlock => "admin_manufacturer_details_block";
        public static string CustomerDetailsBlock => "admin_customer_details_block";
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
    /// <summary>Checks the admin forms' anti-forgery token; the stand-in's forms carry none.</summary>
    public class AdminAntiForgeryAttribute : Attribute, IFilterMetadata
    {
        public AdminAntiForgeryAttribute(bool ignore = false) { }
    }

    /// <summary>Checks the public forms' anti-forgery token; the stand-in's forms carry none.</summary>
    public class PublicAntiForgeryAttribute : Attribute, IFilterMetadata
    {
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

namespace Nop.Web.Framework.Controllers
{
    /// <summary>Lets the action answer only a form that has one of the named fields.</summary>
    public class FormValueRequiredAttribute : Microsoft.AspNetCore.Mvc.ActionConstraints.ActionMethodSelectorAttribute
    {
        private readonly string[] _submitButtonNames;

        public FormValueRequiredAttribute(params string[] submitButtonNames) => _submitButtonNames = submitButtonNames;

        public override bool IsValidForRequest(RouteContext routeContext, Microsoft.AspNetCore.Mvc.Abstractions.ActionDescriptor action)
        {
            var request = routeContext.HttpContext.Request;
            return request.HasFormContentType && _submitButtonNames.Any(name => request.Form.ContainsKey(name));
        }
    }
}

namespace Nop.Web.Framework.Extensions
{
    public static class SelectListExtensions
    {
        public static SelectList ToSelectList<TEnum>(this TEnum enumObj, bool markCurrentAsSelected = true) where TEnum : struct =>
            new(Enum.GetValues(typeof(TEnum)).Cast<TEnum>().Select(e => new { ID = Convert.ToInt32(e), Name = CommonHelper.ConvertEnum(e.ToString()) }),
                "ID", "Name", markCurrentAsSelected ? Convert.ToInt32(enumObj) : null);
    }
}

namespace Nop.Web.Framework.Models
{
    /// <summary>A grid's request: page number (from 1) and size.</summary>
    public abstract partial record BaseSearchModel : BaseNopModel
    {
        public int Page { get; set; } = 1;
        public int PageSize { get; set; } = 15;
        public int Draw { get; set; }
        public int Start { get; set; }
        public int Length { get; set; }
        public string AvailablePageSizes { get; set; }

        public void SetGridPageSize() => SetGridPageSize(15, "10, 15, 20, 50, 100");

        public void SetGridPageSize(int pageSize, string availablePageSizes = null)
        {
            Start = 0;
            Length = PageSize = pageSize;
            AvailablePageSizes = availablePageSizes;
        }
    }

    /// <summary>A grid's answer: one page of rows and the total.</summary>
    public abstract partial record BasePagedListModel<T> : BaseNopModel where T : BaseNopModel
    {
        public IEnumerable<T> Data { get; set; }
        public int Draw { get; set; }
        public int RecordsFiltered { get; set; }
        public int RecordsTotal { get; set; }
    }
}

namespace Nop.Web.Framework.Models.Extensions
{
    public static class PagedListExtensions
    {
        public static IPagedList<T> ToPagedList<T>(this IList<T> list, BaseSearchModel searchModel) =>
            new PagedList<T>(list, Math.Max(searchModel.Page - 1, 0), searchModel.PageSize);

        public static TListModel PrepareToGrid<TListModel, TModel, TObject>(this TListModel listModel, BaseSearchModel searchModel,
            IPagedList<TObject> objectList, Func<IEnumerable<TModel>> dataFillFunction)
            where TListModel : BasePagedListModel<TModel> where TModel : BaseNopModel
        {
            listModel.Data = dataFillFunction?.Invoke();
            listModel.Draw = searchModel?.Draw ?? 0;
            listModel.RecordsTotal = objectList?.TotalCount ?? 0;
            listModel.RecordsFiltered = objectList?.TotalCount ?? 0;
            return listModel;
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
    /// <summary>An empty JSON answer.</summary>
    public class NullJsonResult : JsonResult
    {
        public NullJsonResult() : base(null) { }
    }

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
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            if (!allowHtml)
                text = System.Net.WebUtility.HtmlEncode(text);
            return convertPlainTextToHtml ? text.Replace("\r\n", "<br />").Replace("\n", "<br />") : text;
        }
    }
}
