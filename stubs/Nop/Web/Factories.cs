// Host stand-in: the admin model factories the parts call, written from the parts' callers.
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Security;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Models.Extensions;

namespace Nop.Web.Areas.Admin.Factories
{
    public interface ICategoryModelFactory
    {
        AddProductToCategorySearchModel PrepareAddProductToCategorySearchModel(AddProductToCategorySearchModel searchModel);
        AddProductToCategoryListModel PrepareAddProductToCategoryListModel(AddProductToCategorySearchModel searchModel);
        Task<AddProductToCategorySearchModel> PrepareAddProductToCategorySearchModelAsync(AddProductToCategorySearchModel searchModel) =>
            Task.FromResult(PrepareAddProductToCategorySearchModel(searchModel));
    }

    /// <summary>The "add products" popup's search and its grid of products.</summary>
    public class CategoryModelFactory : ICategoryModelFactory
    {
        private readonly IProductService _productService;

        public CategoryModelFactory(IProductService productService) => _productService = productService;

        /// <summary>
        /// Only the page size is set; nopCommerce also fills the category, manufacturer, store,
        /// vendor and product type lists for the search form.
        /// </summary>
        public AddProductToCategorySearchModel PrepareAddProductToCategorySearchModel(AddProductToCategorySearchModel searchModel)
        {
            searchModel.SetGridPageSize();
            return searchModel;
        }

        public AddProductToCategoryListModel PrepareAddProductToCategoryListModel(AddProductToCategorySearchModel searchModel)
        {
            var products = _productService.SearchProducts(searchModel.Page - 1, searchModel.PageSize,
                searchModel.SearchCategoryId > 0 ? new List<int> { searchModel.SearchCategoryId } : null,
                searchModel.SearchManufacturerId, keywords: searchModel.SearchProductName, showHidden: true);
            return new AddProductToCategoryListModel().PrepareToGrid(searchModel, products, () =>
                products.Select(p => new ProductModel { Id = p.Id, Name = p.Name, Published = p.Published, Price = p.Price }));
        }
    }
}

namespace Nop.Web.Factories
{
    public interface IProductModelFactory
    {
        IEnumerable<Nop.Web.Models.Catalog.ProductOverviewModel> PrepareProductOverviewModels(IEnumerable<Nop.Core.Domain.Catalog.Product> products,
            bool preparePriceModel = true, bool preparePictureModel = true, int? productThumbPictureSize = null,
            bool prepareSpecificationAttributes = false, bool forceRedirectionAfterAddingToCart = false);
        Task<IEnumerable<Nop.Web.Models.Catalog.ProductOverviewModel>> PrepareProductOverviewModelsAsync(IEnumerable<Nop.Core.Domain.Catalog.Product> products) =>
            Task.FromResult(PrepareProductOverviewModels(products));
    }

    /// <summary>Product boxes: name, slug, short description and price.</summary>
    public class ProductModelFactory : IProductModelFactory
    {
        private readonly Nop.Services.Seo.IUrlRecordService _urlRecordService;

        public ProductModelFactory(Nop.Services.Seo.IUrlRecordService urlRecordService) => _urlRecordService = urlRecordService;

        /// <summary>
        /// The preparation flags are ignored: there are no pictures or specifications, and the raw
        /// Price is formatted as "N2" without currency conversion or price calculation.
        /// </summary>
        public IEnumerable<Nop.Web.Models.Catalog.ProductOverviewModel> PrepareProductOverviewModels(IEnumerable<Nop.Core.Domain.Catalog.Product> products,
            bool preparePriceModel = true, bool preparePictureModel = true, int? productThumbPictureSize = null,
            bool prepareSpecificationAttributes = false, bool forceRedirectionAfterAddingToCart = false) =>
            products.Select(p => new Nop.Web.Models.Catalog.ProductOverviewModel
            {
                Id = p.Id,
                Name = p.Name,
                SeName = _urlRecordService.GetSeName(p),
                ShortDescription = p.ShortDescription,
                Price = p.Price,
                ProductPrice = new Nop.Web.Models.Catalog.ProductPriceModel { PriceValue = p.Price, Price = p.Price.ToString("N2") }
            }).ToList();
    }

    public interface ICommonModelFactory
    {
        Nop.Web.Models.Common.LogoModel PrepareLogoModel();
    }

    /// <summary>The store's name and the logo served from the site root.</summary>
    public class CommonModelFactory : ICommonModelFactory
    {
        private readonly Nop.Core.IStoreContext _storeContext;
        private readonly Nop.Core.IWebHelper _webHelper;

        public CommonModelFactory(Nop.Core.IStoreContext storeContext, Nop.Core.IWebHelper webHelper)
        {
            _storeContext = storeContext;
            _webHelper = webHelper;
        }

        /// <summary>
        /// The logo is always logo.png at the store root, not the configured logo picture or the
        /// theme's logo.
        /// </summary>
        public Nop.Web.Models.Common.LogoModel PrepareLogoModel() =>
            new() { StoreName = _storeContext.CurrentStore.Name, LogoPath = _webHelper.GetStoreLocation() + "logo.png" };
    }
}
