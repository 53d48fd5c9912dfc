// Host stand-in: the parts' own routes and the admin tab-strip event, written from the parts' callers.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Routing;

namespace Nop.Web.Framework.Mvc.Routing
{
    /// <summary>A part's routes; a part implements whichever form it has.</summary>
    public interface IRouteProvider
    {
        void RegisterRoutes(IRouteBuilder routeBuilder) { }
        void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder) { }
        int Priority { get; }
    }

    /// <summary>Collects the routes of the older form; the host maps each to an endpoint.</summary>
    public class RouteCollector : IRouteBuilder
    {
        public RouteCollector(IApplicationBuilder applicationBuilder)
        {
            ApplicationBuilder = applicationBuilder;
            ServiceProvider = applicationBuilder.ApplicationServices;
        }

        public IApplicationBuilder ApplicationBuilder { get; }
        public IRouter DefaultHandler { get; set; } = new RouteHandler(_ => Task.CompletedTask);
        public IServiceProvider ServiceProvider { get; }
        public IList<IRouter> Routes { get; } = new List<IRouter>();

        public IRouter Build() => throw new NotSupportedException();

        public void MapTo(IEndpointRouteBuilder endpoints)
        {
            foreach (var route in Routes.OfType<Route>())
                endpoints.MapControllerRoute(route.Name, route.RouteTemplate, route.Defaults);
        }
    }
}

namespace Nop.Web.Framework.Localization
{
    public static class LocalizedRouteExtensions
    {
        /// <summary>A route; the stand-in has one language, so no language prefix is added.</summary>
        public static IRouteBuilder MapLocalizedRoute(this IRouteBuilder routeBuilder, string name, string template, object defaults) =>
            routeBuilder.MapRoute(name, template, defaults);
    }
}

namespace Nop.Web.Framework.Events
{
    /// <summary>Published when an admin page renders a tab strip; consumers add blocks of HTML to it.</summary>
    public class AdminTabStripCreated
    {
        public AdminTabStripCreated(IHtmlHelper helper, string tabStripName)
        {
            Helper = helper;
            TabStripName = tabStripName;
            BlocksToRender = new List<IHtmlContent>();
        }

        public IHtmlHelper Helper { get; }
        public string TabStripName { get; }
        public IList<IHtmlContent> BlocksToRender { get; }
    }
}
