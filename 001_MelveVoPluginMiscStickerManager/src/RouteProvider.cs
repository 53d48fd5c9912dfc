using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Web.Framework.Mvc.Routing;
using Nop.Web.Infrastructure;

namespace MelveVo.Plugin.Misc.StickerManager;

/// <summary>
/// Represents plugin route provider
/// </summary>
public class RouteProvider : BaseRouteProvider, IRouteProvider
{
    /// <summary>
    /// Register routes
    /// </summary>
    /// <param name="endpointRouteBuilder">Route builder</param>
    public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
    {
        var lang = GetLanguageRoutePattern();
        var pattern = $"{lang}/";

        //stickers virtual category
        endpointRouteBuilder.MapControllerRoute("StickersVirtualCategory", $"{pattern}stickers/virtualcategory/{{systemName}}",
            new { controller = "StickerManager", action = "VirtualCategory" });
    }

    /// <summary>
    /// Gets a priority of route provider
    /// </summary>
    public int Priority => 10;
}
