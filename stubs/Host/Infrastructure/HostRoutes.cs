// Host stand-in: the named routes of the host's pages that the parts link to.
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Seo;
using Nop.Data;

namespace Nop.Web.Infrastructure
{
    public static class HostRoutes
    {
        public static void Map(IEndpointRouteBuilder endpoints)
        {
            endpoints.MapControllerRoute("Homepage", "", new { controller = "Home", action = "Index" });
            foreach (var entity in new[] { "Product", "Category", "Manufacturer" })
                endpoints.MapControllerRoute(entity, "{SeName}", new { controller = "Catalog", action = entity },
                    new { SeName = new SlugConstraint(entity) });
            endpoints.MapControllerRoute("ShoppingCart", "cart", new { controller = "ShoppingCart", action = "Cart" });
            endpoints.MapControllerRoute("Register", "register", new { controller = "Customer", action = "Register" });
            endpoints.MapDynamicControllerRoute<Nop.Web.Framework.Seo.GenericPathRouteTransformer>("{SeName}");
            endpoints.MapGet("sitemap.xml", (Nop.Services.Seo.ISitemapGenerator sitemapGenerator) => Results.Content(sitemapGenerator.Generate(null), "text/xml"));
            endpoints.MapControllerRoute("CheckoutCompleted", "checkout/completed/{orderId:int}", new { controller = "Checkout", action = "Completed" });
            endpoints.MapControllerRoute("OrderDetails", "orderdetails/{orderId:int}", new { controller = "Order", action = "Details" });
            // Pictures are served by id from their stored binary; nopCommerce serves picture files
            // under images/thumbs with generated file names.
            endpoints.MapGet("images/{pictureId:int}", (int pictureId, IRepository<Picture> pictures, IRepository<PictureBinary> binaries) =>
            {
                var picture = pictures.Table.FirstOrDefault(p => p.Id == pictureId);
                var binary = binaries.Table.FirstOrDefault(b => b.PictureId == pictureId);
                return picture == null || binary == null ? Results.NotFound() : Results.File(binary.BinaryData, picture.MimeType);
            });
            endpoints.MapGet("download/getfileupload/{downloadId?}", async (HttpContext context, Nop.Services.Media.IDownloadService downloadService) =>
            {
                Guid.TryParse(context.GetRouteValue("downloadId")?.ToString() ?? context.Request.Query["downloadId"], out var downloadGuid);
                var download = await downloadService.GetDownloadByGuidAsync(downloadGuid);
                return download?.DownloadBinary == null ? Results.NotFound() : Results.File(download.DownloadBinary,
                    string.IsNullOrEmpty(download.ContentType) ? "application/octet-stream" : download.ContentType, download.Filename + download.Extension);
            });
        }

        /// <summary>Matches a slug of the given entity.</summary>
        private class SlugConstraint(string entityName) : IRouteConstraint
        {
            public bool Match(HttpContext httpContext, IRouter route, string routeKey, RouteValueDictionary values, RouteDirection routeDirection)
            {
                if (routeDirection == RouteDirection.UrlGeneration)
                    return true;
                var slug = values[routeKey]?.ToString();
                return httpContext.RequestServices.GetRequiredService<IRepository<UrlRecord>>().Table
                    .Any(u => u.Slug == slug && u.EntityName == entityName && u.IsActive);
            }
        }
    }
}
