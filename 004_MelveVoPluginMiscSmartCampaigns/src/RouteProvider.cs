/*
 * Maps the unsubscribe URL, with the email address taken from its last path segment, to the
 * Unsubscribe action of the SmartCampaignUnsubscriber controller, registered at route priority
 * 100.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Web.Framework.Mvc.Routing;

namespace MelveVo.Plugin.Misc.SmartCampaigns;

public class RouteProvider : IRouteProvider
{
    public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
    {
        endpointRouteBuilder.MapControllerRoute(
            "MelveVo.Plugin.Misc.SmartCampaigns.Unsubscriber", 
            "smartcampaignunsubscriber/unsubscribe/{email}",
            new { controller = "SmartCampaignUnsubscriber", action = "Unsubscribe" });
    }

    public int Priority => 100;
}
