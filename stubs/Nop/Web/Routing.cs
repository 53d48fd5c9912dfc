// Host stand-in: the parts' route providers, written from the parts' callers.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;

namespace Nop.Web.Framework.Mvc.Routing
{
    /// <summary>A part's routes; a part implements whichever form it has, the host calls the endpoint form.</summary>
    public interface IRouteProvider
    {
        void RegisterRoutes(IRouteBuilder routeBuilder) { }

        void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
        {
            var routeBuilder = new EndpointRouteBuilderAdapter(endpointRouteBuilder);
            RegisterRoutes(routeBuilder);
            foreach (var route in routeBuilder.Routes.OfType<Route>())
                endpointRouteBuilder.MapControllerRoute(route.Name, route.RouteTemplate, route.Defaults, null, route.DataTokens);
        }

        int Priority { get; }
    }

    /// <summary>Collects the routes a part maps with the older route builder.</summary>
    public class EndpointRouteBuilderAdapter : IRouteBuilder
    {
        private class NoHandler : IRouter
        {
            public VirtualPathData GetVirtualPath(VirtualPathContext context) => null;
            public Task RouteAsync(RouteContext context) => Task.CompletedTask;
        }

        public EndpointRouteBuilderAdapter(IEndpointRouteBuilder endpoints)
        {
            ApplicationBuilder = endpoints.CreateApplicationBuilder();
            ServiceProvider = endpoints.ServiceProvider;
        }

        public IApplicationBuilder ApplicationBuilder { get; }
        public IRouter DefaultHandler { get; set; } = new NoHandler();
        public IServiceProvider ServiceProvider { get; }
        public IList<IRouter> Routes { get; } = new List<IRouter>();
        public IRouter Build() => throw new NotSupportedException();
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
