// Host stand-in: the admin models the parts fill, written from the parts' callers.
namespace Nop.Web.Areas.Admin.Models.Common
{
    /// <summary>
    /// This stub has only two levels, so their numeric values differ from nopCommerce's enum, which
    /// also has Pass, Recommendation and Fail.
    /// </summary>
    public enum SystemWarningLevel
    {
        CopyrightRemovalKey,
        Warning
    }

    public partial record SystemWarningModel : Nop.Web.Framework.Models.BaseNopModel
    {
        public SystemWarningLevel Level { get; set; }
        public string Text { get; set; }
        public bool DontEncode { get; set; }
    }

    /// <summary>Published by the system-warnings page; consumers add their warnings.</summary>
    public class SystemWarningCreatedEvent
    {
        public IList<SystemWarningModel> SystemWarnings { get; } = new List<SystemWarningModel>();
    }
}

namespace Nop.Web.Models.Checkout
{
    public partial record CheckoutCompletedModel : Nop.Web.Framework.Models.BaseNopModel
    {
        public int OrderId { get; set; }
        public string CustomOrderNumber { get; set; }
    }
}

namespace Nop.Web.Models.Media
{
    public partial record PictureModel : Nop.Web.Framework.Models.BaseNopModel
    {
        public string ImageUrl { get; set; }
        public string FullSizeImageUrl { get; set; }
        public string Title { get; set; }
        public string AlternateText { get; set; }
    }
}

namespace Nop.Web.Infrastructure.Cache
{
    /// <summary>Cache keys of the public models: {0} id, {1} picture size, {2} default picture, {3} language, {4} secured, {5} store.</summary>
    public static class NopModelCacheDefaults
    {
        public static Nop.Core.Caching.CacheKey ProductAttributeImageSquarePictureModelKey => new("Nop.pres.productattribute.imagesquare.picture-{0}-{1}-{2}");
        public static string ProductDetailsPicturesPrefixCacheKey => "Nop.pres.product.detailspictures";
        public static string ProductDetailsPicturesPrefixCacheKeyById => "Nop.pres.product.detailspictures-{0}-";
        public static string CategoryPictureModelKey => "Nop.pres.category.picture-{0}-{1}-{2}-{3}-{4}-{5}";
        public static string ManufacturerPictureModelKey => "Nop.pres.manufacturer.picture-{0}-{1}-{2}-{3}-{4}-{5}";
    }
}

namespace Nop.Web.Areas.Admin.Models.Catalog
{
    public partial record ProductModel
    {
        public decimal Price { get; set; }
        public bool Published { get; set; }
        public int StockQuantity { get; set; }
    }

    public partial record AddProductToCategorySearchModel : Nop.Web.Framework.Models.BaseSearchModel
    {
        public string SearchProductName { get; set; }
        public int SearchCategoryId { get; set; }
        public int SearchManufacturerId { get; set; }
    }

    public partial record AddProductToCategoryListModel : Nop.Web.Framework.Models.BasePagedListModel<ProductModel> { }

    public partial record AddProductToCategoryModel : Nop.Web.Framework.Models.BaseNopModel
    {
        public int CategoryId { get; set; }
        public IList<int> SelectedProductIds { get; set; } = new List<int>();
    }
}

namespace Nop.Web.Models.Catalog
{
    public partial record ProductOverviewModel
    {
        public string SeName { get; set; }
        public string ShortDescription { get; set; }
        public decimal Price { get; set; }
    }

    /// <summary>The paging of a product list.</summary>
    public partial record CatalogPagingFilteringModel : Nop.Web.Framework.Models.BaseNopModel
    {
        public int PageNumber { get; set; } = 1;
        public int PageSize { get; set; }
        public int TotalItems { get; set; }
        public int TotalPages { get; set; }
        public IList<Microsoft.AspNetCore.Mvc.Rendering.SelectListItem> PageSizeOptions { get; set; } = new List<Microsoft.AspNetCore.Mvc.Rendering.SelectListItem>();

        public void LoadPagedList<T>(Nop.Core.IPagedList<T> pagedList)
        {
            PageNumber = pagedList.PageIndex + 1;
            PageSize = pagedList.PageSize;
            TotalItems = pagedList.TotalCount;
            TotalPages = (pagedList.TotalCount + pagedList.PageSize - 1) / Math.Max(pagedList.PageSize, 1);
        }
    }
}

namespace Nop.Web.Areas.Admin.Models.Customers
{
    public partial record CustomerModel : Nop.Web.Framework.Models.BaseNopEntityModel
    {
        public string Email { get; set; }
    }
}

namespace Nop.Web.Models.Common
{
    public partial record LogoModel : Nop.Web.Framework.Models.BaseNopModel
    {
        public string StoreName { get; set; }
        public string LogoPath { get; set; }
    }
}
