/*
 * Registers the single route that sends requests for plugins/MelveVo.PriceManager/RunTask to the
 * RunTask action of the PriceManagerTask controller, with priority 0.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Web.Framework.Mvc.Routing;

namespace MelveVo.Plugin.Misc.PriceManager
{
    /// <summary>
    /// The address the background runner posts its task to
    /// </summary>
    public class RouteProvider : IRouteProvider
    {
        public void RegisterRoutes(IRouteBuilder routeBuilder)
        {
            routeBuilder.MapRoute("Plugin.Misc.PriceManager.RunTask", "plugins/MelveVo.PriceManager/RunTask",
                new { controller = "PriceManagerTask", action = "RunTask" });
        }

        public int Priority => 0;
    }
}
