// Host stand-in: grid and paging models, model factories, widget zones and the newer admin menu, written from the parts' callers.
using FluentValidation;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Customers;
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

    /// <summary>A grid's request: the page (from 1) and its size.</summary>
    public partial record BaseSearchModel : BaseNopModel, IPagingRequestModel
    {
        public int Page { get; set; } = 1;
        public int PageSize { get; set; } = 15;
        public int Start { get; set; }
        public int Length { get; set; } = 15;
        public string AvailablePageSizes { get; set; }

        public void SetGridPageSize(int pageSize = 15, string availablePageSizes = null)
        {
            Page = Math.Max(Page, 1);
            PageSize = pageSize;
            Length = pageSize;
            AvailablePageSizes = availablePageSizes ?? "7, 15, 20, 50, 100";
        }
    }

    /// <summary>A grid's rows with the total the grid pages through.</summary>
    public partial record BasePagedListModel<T> : BaseNopModel where T : BaseNopModel
    {
        public IEnumerable<T> Data { get; set; } = new List<T>();
        public int Draw { get; set; }
        public int RecordsTotal { get; set; }
        public int RecordsFiltered { get; set; }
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

        public static TListModel PrepareToGrid<TListModel, TModel, TObject>(this TListModel listModel, BaseSearchModel searchModel,
            IPagedList<TObject> objectList, Func<IEnumerable<TModel>> dataFillFunction)
            where TListModel : BasePagedListModel<TModel> where TModel : BaseNopModel
        {
            listModel.Data = dataFillFunction().ToList();
            listModel.RecordsTotal = objectList?.TotalCount ?? 0;
            listModel.RecordsFiltered = listModel.RecordsTotal;
            return listModel;
        }

        public static async Task<TListModel> PrepareToGridAsync<TListModel, TModel, TObject>(this TListModel listModel, BaseSearchModel searchModel,
            IPagedList<TObject> objectList, Func<IAsyncEnumerable<TModel>> dataFillFunction)
            where TListModel : BasePagedListModel<TModel> where TModel : BaseNopModel
        {
            var data = new List<TModel>();
            await foreach (var item in dataFillFunction())
                data.Add(item);
            listModel.Data = data;
            listModel.RecordsTotal = objectList?.TotalCount ?? 0;
            listModel.RecordsFiltered = listModel.RecordsTotal;
            return listModel;
        }
    }
}

namespace Nop.Web.Framework.Models.Cms
{
    public static class WidgetModelDefaults
    {
        public static string WidgetPrefixCacheKey => "Nop.pres.widget.";
    }
}

namespace Nop.Web.Framework.Factories
{
    public interface IStoreMappingSupportedModelFactory
    {
        Task PrepareModelStoresAsync<TModel, TEntity>(TModel model, TEntity entity, bool ignoreStoreMappings)
            where TModel : IStoreMappingSupportedModel where TEntity : BaseEntity, IStoreMappingSupported;
    }

    public interface IAclSupportedModelFactory
    {
        Task PrepareModelCustomerRolesAsync<TModel, TEntity>(TModel model, TEntity entity, bool ignoreAclMappings)
            where TModel : IAclSupportedModel where TEntity : BaseEntity, IAclSupported;
    }

    public interface ILocalizedModelFactory
    {
        Task<IList<T>> PrepareLocalizedModelsAsync<T>(Func<T, int, Task> configure = null) where T : ILocalizedLocaleModel, new();
    }

    /// <summary>Fills the stores, roles and languages the admin forms offer.</summary>
    public class ModelFactories : IStoreMappingSupportedModelFactory, IAclSupportedModelFactory, ILocalizedModelFactory
    {
        public async Task PrepareModelStoresAsync<TModel, TEntity>(TModel model, TEntity entity, bool ignoreStoreMappings)
            where TModel : IStoreMappingSupportedModel where TEntity : BaseEntity, IStoreMappingSupported
        {
            if (!ignoreStoreMappings && entity != null)
                model.SelectedStoreIds = (await EngineContext.Current.Resolve<IStoreMappingService>().GetStoreMappingsAsync(entity)).Select(m => m.StoreId).ToList();
            model.AvailableStores = (await EngineContext.Current.Resolve<IStoreService>().GetAllStoresAsync())
                .Select(s => new SelectListItem(s.Name, s.Id.ToString(), model.SelectedStoreIds?.Contains(s.Id) == true)).ToList();
        }

        public async Task PrepareModelCustomerRolesAsync<TModel, TEntity>(TModel model, TEntity entity, bool ignoreAclMappings)
            where TModel : IAclSupportedModel where TEntity : BaseEntity, IAclSupported
        {
            if (!ignoreAclMappings && entity != null)
                model.SelectedCustomerRoleIds = (await EngineContext.Current.Resolve<IAclService>().GetAclRecordsAsync(entity)).Select(a => a.CustomerRoleId).ToList();
            model.AvailableCustomerRoles = (await EngineContext.Current.Resolve<ICustomerService>().GetAllCustomerRolesAsync(true))
                .Select(r => new SelectListItem(r.Name, r.Id.ToString(), model.SelectedCustomerRoleIds?.Contains(r.Id) == true)).ToList();
        }

        public async Task<IList<T>> PrepareLocalizedModelsAsync<T>(Func<T, int, Task> configure = null) where T : ILocalizedLocaleModel, new()
        {
            var locales = new List<T>();
            foreach (var language in await EngineContext.Current.Resolve<ILanguageService>().GetAllLanguagesAsync(true))
            {
                var locale = new T { LanguageId = language.Id };
                if (configure != null)
                    await configure(locale, language.Id);
                locales.Add(locale);
            }
            return locales;
        }
    }
}

namespace Nop.Web.Framework.Infrastructure
{
    /// <summary>The admin widget zones the host's edit pages render.</summary>
    public static class AdminWidgetZones
    {
        public static string ProductDetailsBlock => "admin_product_details_block";
        public static string CategoryDetailsBlock => "admin_category_details_block";
        public static string ManufacturerDetailsBlock => "admin_manufacturer_details_block";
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

namespace Nop.Web.Framework.Events
{
    /// <summary>Published when the admin menu is built; consumers add their items.</summary>
    public class AdminMenuCreatedEvent
    {
        public AdminMenuCreatedEvent(Nop.Web.Framework.Menu.AdminMenuItem rootMenuItem) => RootMenuItem = rootMenuItem;

        public Nop.Web.Framework.Menu.AdminMenuItem RootMenuItem { get; }
    }
}

namespace Nop.Web.Framework.Validators
{
    public static class ValidatorExtensions
    {
        public static IRuleBuilderOptions<T, TProperty> WithMessageAwait<T, TProperty>(this IRuleBuilderOptions<T, TProperty> rule, Task<string> message) =>
            rule.WithMessage(message.GetAwaiter().GetResult());
    }
}

namespace Nop.Web.Framework.UI.Paging
{
    /// <summary>A page of a list: its number (from 1), size and totals.</summary>
    public abstract partial record BasePageableModel : BaseNopModel
    {
        public int PageIndex { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public int TotalItems { get; set; }
        public int TotalPages { get; set; }
        public int FirstItem { get; set; }
        public int LastItem { get; set; }
        public bool HasPreviousPage { get; set; }
        public bool HasNextPage { get; set; }

        public void LoadPagedList<T>(IPagedList<T> pagedList)
        {
            PageIndex = pagedList.PageIndex;
            PageNumber = pagedList.PageIndex + 1;
            PageSize = pagedList.PageSize;
            TotalItems = pagedList.TotalCount;
            TotalPages = (pagedList.TotalCount + pagedList.PageSize - 1) / Math.Max(pagedList.PageSize, 1);
            FirstItem = pagedList.PageIndex * pagedList.PageSize + 1;
            LastItem = Math.Min(pagedList.TotalCount, (pagedList.PageIndex + 1) * pagedList.PageSize);
            HasPreviousPage = PageIndex > 0;
            HasNextPage = PageNumber < TotalPages;
        }
    }
}

namespace Nop.Web.Framework.Mvc.Routing
{
    /// <summary>A part's routes; the host maps every provider's, highest priority first.</summary>
    public interface IRouteProvider
    {
        void RegisterRoutes(Microsoft.AspNetCore.Routing.IEndpointRouteBuilder endpointRouteBuilder);
        int Priority { get; }
    }

    public abstract class BaseRouteProvider
    {
        /// <summary>The optional language segment of a public route.</summary>
        protected string GetLanguageRoutePattern() => "{language:regex(^[a-z]{{2}}$)?}";
    }
}

namespace Nop.Web.Framework.Mvc
{
    /// <summary>An empty JSON result.</summary>
    public class NullJsonResult : Microsoft.AspNetCore.Mvc.JsonResult
    {
        public NullJsonResult() : base(null) { }
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>Checks the language segment of the URL; the stand-in has one language and no segment, so it checks nothing.</summary>
    public class CheckLanguageSeoCodeAttribute : Attribute, Microsoft.AspNetCore.Mvc.Filters.IFilterMetadata
    {
        public CheckLanguageSeoCodeAttribute(bool ignore = false) => IgnoreFilter = ignore;

        public bool IgnoreFilter { get; }
    }
}

namespace Nop.Web.Framework.Controllers
{
    /// <summary>Selects the action only when the posted form has one of the given fields.</summary>
    public class FormValueRequiredAttribute : Microsoft.AspNetCore.Mvc.ActionConstraints.ActionMethodSelectorAttribute
    {
        private readonly string[] _submitButtonNames;

        public FormValueRequiredAttribute(params string[] submitButtonNames) => _submitButtonNames = submitButtonNames;

        public override bool IsValidForRequest(Microsoft.AspNetCore.Routing.RouteContext routeContext, Microsoft.AspNetCore.Mvc.Abstractions.ActionDescriptor action)
        {
            var request = routeContext.HttpContext.Request;
            return request.HasFormContentType && _submitButtonNames.Any(name => request.Form.Keys.Any(k => k.Equals(name, StringComparison.InvariantCultureIgnoreCase)));
        }
    }
}
