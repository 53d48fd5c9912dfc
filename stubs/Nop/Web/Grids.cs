// Host stand-in: grids (search and list models), model factories, events, routes and public models the parts use,
// written from the parts' callers.
using System.Reflection;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Framework.Models;

namespace Nop.Web.Framework.Models
{
    public interface IPagingRequestModel
    {
        int Page { get; }
        int PageSize { get; }
    }

    public partial record BaseSearchModel : BaseNopModel, IPagingRequestModel
    {
        public int Page => Length > 0 ? Start / Length + 1 : 1;
        public int PageSize => Length;
        public int Draw { get; set; }
        public int Start { get; set; }
        public int Length { get; set; }
        public string AvailablePageSizes { get; set; }

        /// <summary>
        /// The defaults are fixed here rather than read from the admin-area settings.
        /// </summary>
        public void SetGridPageSize(int pageSize = 15, string availablePageSizes = null)
        {
            if (Length <= 0)
                Length = pageSize;
            AvailablePageSizes = availablePageSizes ?? "7, 15, 20, 50, 100";
        }
    }

    public abstract partial record BasePagedListModel<T> : BaseNopModel where T : BaseNopModel
    {
        public IEnumerable<T> Data { get; set; }
        public int Draw { get; set; }
        public int RecordsFiltered { get; set; }
        public int RecordsTotal { get; set; }
    }

    public interface IAclSupportedModel
    {
        IList<int> SelectedCustomerRoleIds { get; set; }
        IList<SelectListItem> AvailableCustomerRoles { get; set; }
    }

    public interface IStoreMappingSupportedModel
    {
        IList<int> SelectedStoreIds { get; set; }
        IList<SelectListItem> AvailableStores { get; set; }
    }
}

namespace Nop.Web.Framework.Models.Extensions
{
    public static class ModelExtensions
    {
        public static IPagedList<T> ToPagedList<T>(this IList<T> list, IPagingRequestModel pagingRequestModel) =>
            new PagedList<T>(list, pagingRequestModel.Page - 1, pagingRequestModel.PageSize);

        public static IPagedList<T> ToPagedList<T>(this IList<T> list, BaseSearchModel searchModel) =>
            new PagedList<T>(list, searchModel.Page - 1, searchModel.PageSize);

        public static TListModel PrepareToGrid<TListModel, TModel, TObject>(this TListModel listModel, BaseSearchModel searchModel,
            IPagedList<TObject> objectList, Func<IEnumerable<TModel>> dataFillFunction)
            where TListModel : BasePagedListModel<TModel> where TModel : BaseNopModel
        {
            listModel.Data = dataFillFunction().ToList();
            listModel.Draw = searchModel.Draw;
            listModel.RecordsTotal = objectList?.TotalCount ?? 0;
            listModel.RecordsFiltered = objectList?.TotalCount ?? 0;
            return listModel;
        }

        public static async Task<TListModel> PrepareToGridAsync<TListModel, TModel, TObject>(this TListModel listModel, BaseSearchModel searchModel,
            IPagedList<TObject> objectList, Func<IAsyncEnumerable<TModel>> dataFillFunction)
            where TListModel : BasePagedListModel<TModel> where TModel : BaseNopModel
        {
            listModel.Data = await dataFillFunction().ToListAsync();
            listModel.Draw = searchModel.Draw;
            listModel.RecordsTotal = objectList?.TotalCount ?? 0;
            listModel.RecordsFiltered = objectList?.TotalCount ?? 0;
            return listModel;
        }
    }
}

namespace Nop.Web.Framework.Models.Cms
{
    public static class WidgetModelDefaults
    {
        public static string WidgetPrefixCacheKey => "Nop.pres.widget";
    }
}

namespace Nop.Web.Framework.Extensions
{
    public static class SelectListItemExtensions
    {
        /// <summary>Whether the list leaves nothing to choose: at most one item besides the "all" item</summary>
        public static bool SelectionIsNotPossible(this IList<SelectListItem> items, bool ignoreZeroValue = true) =>
            items == null || items.Count(i => !ignoreZeroValue || !int.TryParse(i.Value, out var v) || v != 0) < 2;
    }
}

namespace Nop.Web.Framework.Factories
{
    public interface ILocalizedModelFactory
    {
        Task<IList<T>> PrepareLocalizedModelsAsync<T>(Func<T, int, Task> configure = null) where T : ILocalizedLocaleModel, new();
        IList<T> PrepareLocalizedModels<T>(Action<T, int> configure = null) where T : ILocalizedLocaleModel, new() =>
            PrepareLocalizedModelsAsync<T>(configure == null ? null : (locale, languageId) => { configure(locale, languageId); return Task.CompletedTask; }).Result;
    }

    public class LocalizedModelFactory : ILocalizedModelFactory
    {
        private readonly ILanguageService _languageService;

        public LocalizedModelFactory(ILanguageService languageService) => _languageService = languageService;

        public async Task<IList<T>> PrepareLocalizedModelsAsync<T>(Func<T, int, Task> configure = null) where T : ILocalizedLocaleModel, new()
        {
            var locales = new List<T>();
            foreach (var language in await _languageService.GetAllLanguagesAsync(true))
            {
                var locale = new T { LanguageId = language.Id };
                if (configure != null)
                    await configure(locale, language.Id);
                locales.Add(locale);
            }
            return locales;
        }
    }

    public interface IAclSupportedModelFactory
    {
        Task PrepareModelCustomerRolesAsync<TModel, TEntity>(TModel model, TEntity entity, bool ignoreAclMappings)
            where TModel : IAclSupportedModel where TEntity : BaseEntity, IAclSupported;
        void PrepareModelCustomerRoles<TModel, TEntity>(TModel model, TEntity entity, bool ignoreAclMappings)
            where TModel : IAclSupportedModel where TEntity : BaseEntity, IAclSupported =>
            PrepareModelCustomerRolesAsync(model, entity, ignoreAclMappings).GetAwaiter().GetResult();
        /// <summary>Offers the active roles and marks those the entity (the model's Id) is limited to.</summary>
        Task PrepareModelCustomerRolesAsync<TModel>(TModel model, string entityName) where TModel : IAclSupportedModel
        {
            var entityId = (model as BaseNopEntityModel)?.Id ?? 0;
            var acl = Nop.Core.Infrastructure.EngineContext.Current.Resolve<IRepository<AclRecord>>().Table;
            if (entityId > 0 && !model.SelectedCustomerRoleIds.Any())
                model.SelectedCustomerRoleIds = acl.Where(a => a.EntityId == entityId && a.EntityName == entityName).Select(a => a.CustomerRoleId).ToList();
            model.AvailableCustomerRoles = Nop.Core.Infrastructure.EngineContext.Current.Resolve<IRepository<CustomerRole>>().Table.Where(r => r.Active)
                .OrderBy(r => r.Name).ToList()
                .Select(r => new SelectListItem { Text = r.Name, Value = r.Id.ToString(), Selected = model.SelectedCustomerRoleIds.Contains(r.Id) }).ToList();
            return Task.CompletedTask;
        }
    }

    public class AclSupportedModelFactory : IAclSupportedModelFactory
    {
        private readonly IAclService _aclService;
        private readonly IRepository<CustomerRole> _roleRepository;

        public AclSupportedModelFactory(IAclService aclService, IRepository<CustomerRole> roleRepository)
        {
            _aclService = aclService;
            _roleRepository = roleRepository;
        }

        public async Task PrepareModelCustomerRolesAsync<TModel, TEntity>(TModel model, TEntity entity, bool ignoreAclMappings)
            where TModel : IAclSupportedModel where TEntity : BaseEntity, IAclSupported
        {
            if (!ignoreAclMappings && entity != null)
                model.SelectedCustomerRoleIds = (await _aclService.GetCustomerRoleIdsWithAccessAsync(entity)).ToList();
            foreach (var role in _roleRepository.Table.Where(r => r.Active).OrderBy(r => r.Name).ToList())
                model.AvailableCustomerRoles.Add(new SelectListItem
                {
                    Text = role.Name,
                    Value = role.Id.ToString(),
                    Selected = model.SelectedCustomerRoleIds.Contains(role.Id)
                });
        }
    }

    public interface IStoreMappingSupportedModelFactory
    {
        Task PrepareModelStoresAsync<TModel, TEntity>(TModel model, TEntity entity, bool ignoreStoreMappings)
            where TModel : IStoreMappingSupportedModel where TEntity : BaseEntity, IStoreMappingSupported;
    }

    public class StoreMappingSupportedModelFactory : IStoreMappingSupportedModelFactory
    {
        private readonly IStoreService _storeService;
        private readonly IStoreMappingService _storeMappingService;

        public StoreMappingSupportedModelFactory(IStoreService storeService, IStoreMappingService storeMappingService)
        {
            _storeService = storeService;
            _storeMappingService = storeMappingService;
        }

        public async Task PrepareModelStoresAsync<TModel, TEntity>(TModel model, TEntity entity, bool ignoreStoreMappings)
            where TModel : IStoreMappingSupportedModel where TEntity : BaseEntity, IStoreMappingSupported
        {
            if (!ignoreStoreMappings && entity != null)
                model.SelectedStoreIds = _storeMappingService.GetStoresIdsWithAccess(entity).ToList();
            foreach (var store in await _storeService.GetAllStoresAsync())
                model.AvailableStores.Add(new SelectListItem
                {
                    Text = store.Name,
                    Value = store.Id.ToString(),
                    Selected = model.SelectedStoreIds.Contains(store.Id)
                });
        }
    }
}

namespace Nop.Web.Areas.Admin.Factories
{
    public interface IBaseAdminModelFactory
    {
        Task PrepareStoresAsync(IList<SelectListItem> items, bool withSpecialDefaultItem = true, string defaultItemText = null);
        void PrepareStores(IList<SelectListItem> items, bool withSpecialDefaultItem = true, string defaultItemText = null) =>
            PrepareStoresAsync(items, withSpecialDefaultItem, defaultItemText).GetAwaiter().GetResult();
        async Task PrepareEmailAccountsAsync(IList<SelectListItem> items, bool withSpecialDefaultItem = true, string defaultItemText = null, bool loadDefaultItem = true)
        {
            foreach (var account in await Nop.Core.Infrastructure.EngineContext.Current.Resolve<Nop.Services.Messages.IEmailAccountService>().GetAllEmailAccountsAsync())
                items.Add(new SelectListItem { Value = account.Id.ToString(), Text = $"{account.DisplayName} ({account.Email})" });
            if (loadDefaultItem && withSpecialDefaultItem)
                items.Insert(0, new SelectListItem { Value = "0", Text = defaultItemText ?? "---" });
        }
    }

    public class BaseAdminModelFactory : IBaseAdminModelFactory
    {
        private readonly IStoreService _storeService;

        public BaseAdminModelFactory(IStoreService storeService) => _storeService = storeService;

        public async Task PrepareStoresAsync(IList<SelectListItem> items, bool withSpecialDefaultItem = true, string defaultItemText = null)
        {
            foreach (var store in await _storeService.GetAllStoresAsync())
                items.Add(new SelectListItem { Value = store.Id.ToString(), Text = store.Name });
            // The default item's text is a fixed "All" rather than a localized resource.
            if (withSpecialDefaultItem)
                items.Insert(0, new SelectListItem { Value = "0", Text = defaultItemText ?? "All" });
        }
    }
}

namespace Nop.Web.Models.Customer
{
    /// <summary>
    /// Only two of nopCommerce's account tabs are defined.
    /// </summary>
    public enum CustomerNavigationEnum
    {
        Info = 0,
        Orders = 20
    }

    public partial record CustomerNavigationModel : BaseNopModel
    {
        public int SelectedTab { get; set; }
    }
}

namespace Nop.Web.Factories
{
    using Nop.Web.Models.Customer;

    public interface ICustomerModelFactory
    {
        Task<CustomerNavigationModel> PrepareCustomerNavigationModelAsync(CustomerNavigationEnum selectedTabId = 0);
    }

    public class CustomerModelFactory : ICustomerModelFactory
    {
        /// <summary>
        /// Only the selected tab is set; no navigation items are built, unlike nopCommerce.
        /// </summary>
        public Task<CustomerNavigationModel> PrepareCustomerNavigationModelAsync(CustomerNavigationEnum selectedTabId = 0) =>
            Task.FromResult(new CustomerNavigationModel { SelectedTab = (int)selectedTabId });
    }
}

namespace Nop.Web.Models.Catalog
{
    public partial record ProductOverviewModel : BaseNopEntityModel
    {
        public string Name { get; set; }
    }

    public partial record ProductDetailsModel : BaseNopEntityModel
    {
        public string Name { get; set; }

        public partial record ProductAttributeModel : BaseNopEntityModel
        {
            public ProductAttributeModel() => Values = new List<ProductAttributeValueModel>();

            public int ProductId { get; set; }
            public int ProductAttributeId { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public string TextPrompt { get; set; }
            public bool IsRequired { get; set; }
            public string DefaultValue { get; set; }
            public int? SelectedDay { get; set; }
            public int? SelectedMonth { get; set; }
            public int? SelectedYear { get; set; }
            public bool HasCondition { get; set; }
            public IList<string> AllowedFileExtensions { get; set; } = new List<string>();
            public Nop.Core.Domain.Catalog.AttributeControlType AttributeControlType { get; set; }
            public IList<ProductAttributeValueModel> Values { get; set; }
        }

        public partial record ProductAttributeValueModel : BaseNopEntityModel
        {
            public ProductAttributeValueModel() => ImageSquaresPictureModel = new Nop.Web.Models.Media.PictureModel();

            public string Name { get; set; }
            public string ColorSquaresRgb { get; set; }
            public Nop.Web.Models.Media.PictureModel ImageSquaresPictureModel { get; set; }
            public string PriceAdjustment { get; set; }
            public bool PriceAdjustmentUsePercentage { get; set; }
            public decimal PriceAdjustmentValue { get; set; }
            public bool IsPreSelected { get; set; }
            public int PictureId { get; set; }
            public bool CustomerEntersQty { get; set; }
            public int Quantity { get; set; }
        }
    }

    public partial record CategoryModel : BaseNopEntityModel
    {
        public string Name { get; set; }
    }

    public partial record ManufacturerModel : BaseNopEntityModel
    {
        public string Name { get; set; }
    }
}

namespace Nop.Web.Areas.Admin.Models.Catalog
{
    public partial record ProductModel : BaseNopEntityModel
    {
        public string Name { get; set; }
    }

    public partial record CategoryModel : BaseNopEntityModel
    {
        public string Name { get; set; }
    }

    public partial record ManufacturerModel : BaseNopEntityModel
    {
        public string Name { get; set; }
    }
}

namespace Nop.Web.Framework.Infrastructure
{
    public static class AdminWidgetZones
    {
        public static string ProductDetailsBlock => "admin_product_details_block";
        public static string CategoryDetailsBlock => "admin_category_details_block";
        public static string ManufacturerDetailsBlock => "admin_manufacturer_details_block";
        public static string CustomerDetailsBlock => "admin_customer_details_block";
    }
}

namespace Nop.Web.Framework.Events
{
    public class AdminTabStripCreated
    {
        public AdminTabStripCreated(IHtmlHelper helper, string tabStripName)
        {
            Helper = helper;
            TabStripName = tabStripName;
            BlocksToRender = new List<IHtmlContent>();
        }

        public IHtmlHelper Helper { get; }
        public string TabStripName { get; }
        public IList<IHtmlContent> BlocksToRender { get; set; }
    }

    public class AdminMenuCreatedEvent
    {
        public AdminMenuCreatedEvent(Nop.Web.Framework.Menu.AdminMenuItem rootMenuItem) => RootMenuItem = rootMenuItem;

        public Nop.Web.Framework.Menu.AdminMenuItem RootMenuItem { get; }
    }
}

namespace Nop.Web.Framework.Menu
{
    public class AdminMenuItem
    {
        public string SystemName { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public string IconClass { get; set; }
        public bool Visible { get; set; } = true;
        public IList<AdminMenuItem> ChildNodes { get; set; } = new List<AdminMenuItem>();
    }
}

namespace Nop.Web.Framework.Mvc.Routing
{
    public abstract class BaseRouteProvider
    {
        /// <summary>The language part of the URL; the stand-in has no SEO-friendly language URLs</summary>
        protected string GetLanguageRoutePattern() => string.Empty;
    }
}

namespace Nop.Core.Plugins
{
    using Nop.Services.Plugins;

    public interface IPluginFinder
    {
        PluginDescriptor GetPluginDescriptorBySystemName(string systemName, LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly);
    }

    public class PluginFinder : IPluginFinder
    {
        public PluginDescriptor GetPluginDescriptorBySystemName(string systemName, LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly) =>
            PluginService.Descriptors.FirstOrDefault(d => d.SystemName.Equals(systemName, StringComparison.InvariantCultureIgnoreCase) &&
                                                          (loadMode != LoadPluginsMode.InstalledOnly || d.Installed));
    }
}
