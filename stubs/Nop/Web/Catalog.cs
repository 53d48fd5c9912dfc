// Host stand-in: the public catalog models and factories, and the admin catalog models the parts' widgets receive, written from the parts' callers.
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.UI.Paging;
using Nop.Web.Models.Catalog;

namespace Nop.Web.Models.Catalog
{
    /// <summary>The sorting, view mode and page a catalog page is asked for.</summary>
    public partial record CatalogProductsCommand : BasePageableModel
    {
        public int? OrderBy { get; set; }
        public string ViewMode { get; set; }
    }

    public partial record CatalogProductsModel : BasePageableModel
    {
        public bool UseAjaxLoading { get; set; }
        public string WarningMessage { get; set; }
        public string NoResultMessage { get; set; }
        public bool AllowProductSorting { get; set; }
        public IList<SelectListItem> AvailableSortOptions { get; set; } = new List<SelectListItem>();
        public bool AllowProductViewModeChanging { get; set; }
        public IList<SelectListItem> AvailableViewModes { get; set; } = new List<SelectListItem>();
        public bool AllowCustomersToSelectPageSize { get; set; }
        public IList<SelectListItem> PageSizeOptions { get; set; } = new List<SelectListItem>();
        public string ViewMode { get; set; }
        public IList<ProductOverviewModel> Products { get; set; } = new List<ProductOverviewModel>();
    }

    public partial record ProductPriceModel : BaseNopModel
    {
        public string Price { get; set; }
        public decimal? PriceValue { get; set; }
    }

    /// <summary>A product box of a list.</summary>
    public partial record ProductOverviewModel : BaseNopEntityModel
    {
        public ProductPriceModel ProductPrice { get; set; } = new();
        public Nop.Web.Models.Media.PictureModel DefaultPictureModel { get; set; } = new();
    }

    public partial record ProductDetailsModel : BaseNopEntityModel
    {
        public string SeName { get; set; }
        public ProductType ProductType { get; set; }
        public ProductPriceModel ProductPrice { get; set; } = new();
        public IList<ProductDetailsModel> AssociatedProducts { get; set; } = new List<ProductDetailsModel>();
    }
}

namespace Nop.Web.Factories
{
    public interface ICatalogModelFactory
    {
        Task PrepareSortingOptionsAsync(CatalogProductsModel pagingFilteringModel, CatalogProductsCommand command);
        Task PrepareViewModesAsync(CatalogProductsModel pagingFilteringModel, CatalogProductsCommand command);
        Task PreparePageSizeOptionsAsync(CatalogProductsModel pagingFilteringModel, CatalogProductsCommand command,
            bool allowCustomersToSelectPageSize, string pageSizeOptions, int fixedPageSize);
    }

    /// <summary>Sorting by position or name, grid or list, and the page sizes offered.</summary>
    public class CatalogModelFactory : ICatalogModelFactory
    {
        /// <summary>
        /// Here sorting is always allowed, with the same five options every time and names from
        /// CommonHelper.ConvertEnum. The nopCommerce factory reads the catalog settings to decide
        /// which options are shown and in what order, and uses localized names.
        /// </summary>
        public Task PrepareSortingOptionsAsync(CatalogProductsModel pagingFilteringModel, CatalogProductsCommand command)
        {
            command.OrderBy ??= (int)ProductSortingEnum.Position;
            pagingFilteringModel.AllowProductSorting = true;
            foreach (var option in new[] { ProductSortingEnum.Position, ProductSortingEnum.NameAsc, ProductSortingEnum.NameDesc, ProductSortingEnum.PriceAsc, ProductSortingEnum.PriceDesc })
                pagingFilteringModel.AvailableSortOptions.Add(new SelectListItem(CommonHelper.ConvertEnum(option.ToString()), ((int)option).ToString(), command.OrderBy == (int)option));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Here view-mode changing is always allowed, and grid is chosen unless the command asks
        /// for list. The nopCommerce factory takes both the permission and the default mode from
        /// the catalog settings.
        /// </summary>
        public Task PrepareViewModesAsync(CatalogProductsModel pagingFilteringModel, CatalogProductsCommand command)
        {
            pagingFilteringModel.ViewMode = command.ViewMode == "list" ? "list" : "grid";
            pagingFilteringModel.AllowProductViewModeChanging = true;
            pagingFilteringModel.AvailableViewModes.Add(new SelectListItem("Grid", "grid", pagingFilteringModel.ViewMode == "grid"));
            pagingFilteringModel.AvailableViewModes.Add(new SelectListItem("List", "list", pagingFilteringModel.ViewMode == "list"));
            return Task.CompletedTask;
        }

        public Task PreparePageSizeOptionsAsync(CatalogProductsModel pagingFilteringModel, CatalogProductsCommand command,
            bool allowCustomersToSelectPageSize, string pageSizeOptions, int fixedPageSize)
        {
            if (command.PageNumber <= 0)
                command.PageNumber = 1;
            var sizes = (pageSizeOptions ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(s => int.TryParse(s, out var size) ? size : 0).Where(s => s > 0).ToList();
            pagingFilteringModel.AllowCustomersToSelectPageSize = allowCustomersToSelectPageSize && sizes.Any();
            if (!pagingFilteringModel.AllowCustomersToSelectPageSize || !sizes.Contains(command.PageSize))
                command.PageSize = pagingFilteringModel.AllowCustomersToSelectPageSize ? sizes.First() : Math.Max(fixedPageSize, 1);
            foreach (var size in sizes)
                pagingFilteringModel.PageSizeOptions.Add(new SelectListItem(size.ToString(), size.ToString(), size == command.PageSize));
            return Task.CompletedTask;
        }
    }
}
