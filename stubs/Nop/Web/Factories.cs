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
