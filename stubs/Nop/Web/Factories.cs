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

namespace Nop.Web.Framework.Factories
{
    public interface IAclSupportedModelFactory
    {
        void PrepareModelCustomerRoles<TModel, TEntity>(TModel model, TEntity entity, bool ignoreAclMappings)
            where TModel : IAclSupportedModel where TEntity : BaseEntity, IAclSupported;
    }

    /// <summary>Lists the customer roles and, for an entity, selects those its ACL names.</summary>
    public class AclSupportedModelFactory : IAclSupportedModelFactory
    {
        private readonly IAclService _aclService;
        private readonly ICustomerService _customerService;

        public AclSupportedModelFactory(IAclService aclService, ICustomerService customerService)
        {
            _aclService = aclService;
            _customerService = customerService;
        }

        public void PrepareModelCustomerRoles<TModel, TEntity>(TModel model, TEntity entity, bool ignoreAclMappings)
            where TModel : IAclSupportedModel where TEntity : BaseEntity, IAclSupported
        {
            if (!ignoreAclMappings && entity != null)
                model.SelectedCustomerRoleIds = _aclService.GetAclRecords(entity).Select(acl => acl.CustomerRoleId).ToList();
            model.AvailableCustomerRoles = _customerService.GetAllCustomerRoles(true).Select(role => new SelectListItem
            {
                Text = role.Name,
                Value = role.Id.ToString(),
                Selected = model.SelectedCustomerRoleIds.Contains(role.Id)
            }).ToList();
        }
    }

    public interface ILocalizedModelFactory
    {
        IList<T> PrepareLocalizedModels<T>(Action<T, int> configure = null) where T : ILocalizedLocaleModel, new();
    }

    /// <summary>One locale model per language.</summary>
    public class LocalizedModelFactory : ILocalizedModelFactory
    {
        private readonly ILanguageService _languageService;

        public LocalizedModelFactory(ILanguageService languageService) => _languageService = languageService;

        public IList<T> PrepareLocalizedModels<T>(Action<T, int> configure = null) where T : ILocalizedLocaleModel, new() =>
            _languageService.GetAllLanguages(true).Select(language =>
            {
                var locale = new T { LanguageId = language.Id };
                configure?.Invoke(locale, language.Id);
                return locale;
            }).ToList();
    }
}

namespace Nop.Web.Areas.Admin.Factories
{
    public interface IBaseAdminModelFactory
    {
        void PrepareStores(IList<SelectListItem> items, bool withSpecialDefaultItem = true, string defaultItemText = null);
    }

    public class BaseAdminModelFactory : IBaseAdminModelFactory
    {
        private readonly IStoreService _storeService;

        public BaseAdminModelFactory(IStoreService storeService) => _storeService = storeService;

        public void PrepareStores(IList<SelectListItem> items, bool withSpecialDefaultItem = true, string defaultItemText = null)
        {
            foreach (var store in _storeService.GetAllStores(true))
                items.Add(new SelectListItem { Text = store.Name, Value = store.Id.ToString() });
            if (withSpecialDefaultItem)
                items.Insert(0, new SelectListItem { Text = defaultItemText ?? "All", Value = "0" });
        }
    }

    public interface ICategoryModelFactory
    {
        AddProductToCategorySearchModel PrepareAddProductToCategorySearchModel(AddProductToCategorySearchModel searchModel);
        AddProductToCategoryListModel PrepareAddProductToCategoryListModel(AddProductToCategorySearchModel searchModel);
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
