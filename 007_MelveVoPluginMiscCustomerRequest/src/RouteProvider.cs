/*
 * Maps the public customer request pages to actions on one controller, each behind the language
 * route prefix. Every pattern starts with that prefix plus a slash, so localized URLs resolve to
 * the same actions. A constraint keeps the file-upload attribute id to an integer of zero or more.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Web.Framework.Mvc.Routing;
using Nop.Web.Infrastructure;

namespace MelveVo.Plugin.Misc.CustomerRequests
{
    public class RouteProvider : BaseRouteProvider, IRouteProvider
    {
        public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
        {
            // The prefix may be empty when localized URLs are off; the appended slash then follows
            // it directly.
            var locale = GetLanguageRoutePattern();
            locale += "/";

            endpointRouteBuilder.MapControllerRoute(name: "CustomerRequestPopUpWindow",
                 pattern: locale + "customerrequest/popupwindow", defaults: new { controller = "CustomerRequest", action = "PopUpWindow" });

            endpointRouteBuilder.MapControllerRoute(name: "CustomerRequestPopUpWindowPost",
                 pattern: locale + "customerrequest/popupwindowpost", defaults: new { controller = "CustomerRequest", action = "PopUpWindowPost" });

            endpointRouteBuilder.MapControllerRoute(name: "CustomerRequests",
                 pattern: locale + "customerrequest/history", defaults: new { controller = "CustomerRequest", action = "List" });

            // A URL such as customerrequest/details/5 would also fit the two-parameter pattern
            // below, so the details route is kept ahead of it.
            endpointRouteBuilder.MapControllerRoute(name: "CustomerRequestDetails",
                 pattern: locale + "customerrequest/details/{requestId}", defaults: new { controller = "CustomerRequest", action = "RequestDetails" });
            endpointRouteBuilder.MapControllerRoute(name: "CustomerRequestFormPage",
                 pattern: locale + "customerrequest/{id}/{productId}", defaults: new { controller = "CustomerRequest", action = "CustomerRequestPage" });

            // min(0) requires an integer of at least zero, so an id of -1 or a non-numeric value
            // does not match this route.
            endpointRouteBuilder.MapControllerRoute(name: "UploadFileRequestTypeAttribute",
                 pattern: locale + "uploadfilerequesttypeattribute/{attributeId:min(0)}", defaults: new { controller = "CustomerRequest", action = "UploadFileRequestTypeAttribute" });

        }

        public int Priority
        {
            get
            {
                // Fixed priority the platform uses to order this provider among the route
                // providers.
                return 1;
            }
        }
    }
}
