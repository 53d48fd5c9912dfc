// Host stand-in: admin grids, search models, admin model factories, filters and routes, written from the parts' callers.
using System.Text.Json;
using FluentValidation;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure.Mapper;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Framework.Models;

namespace Nop.Web.Framework.Models
{
    /// <summary>A grid's search: the page the grid asks for.</summary>
    public abstract partial record BaseSearchModel : BaseNopModel
    {
        public int Page { get; set; } = 1;
        public int PageSize { get; set; } = 15;
        public int Length { get => PageSize; set => PageSize = value; }
        public int Start { get; set; }
        public string AvailablePageSizes { get; set; } = "15, 50, 100";

        public void SetGridPageSize(int pageSize = 15, string availablePageSizes = null)
        {
            Page = 1;
            PageSize = pageSize;
            AvailablePageSizes = availablePageSizes ?? AvailablePageSizes;
        }
    }

    /// <summary>One page of a grid's rows.</summary>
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
}

namespace Nop.Web.Framework.Models.Extensions
{
    public static class PagedListModelExtensions
    {
        public static async Task<TListModel> PrepareToGridAsync<TListModel, TModel, TObject>(this TListModel listModel,
            BaseSearchModel searchModel, IPagedList<TObject> objectList, Func<IAsyncEnumerable<TModel>> dataFillFunction)
            where TListModel : BasePagedListModel<TModel> where TModel : BaseNopModel
        {
            var data = new List<TModel>();
            await foreach (var item in dataFillFunction())
                data.Add(item);
            listModel.Data = data;
            listModel.RecordsTotal = objectList?.TotalCount ?? 0;
            listModel.RecordsFiltered = objectList?.TotalCount ?? 0;
            return listModel;
        }
    }
}

namespace Nop.Web.Framework.Extensions
{
    public static class SelectListExtensions
    {
        /// <summary>True when there is nothing to choose: at most one item.</summary>
        public static bool SelectionIsNotPossible(this IList<SelectListItem> items, bool ignoreZeroValue = true) =>
            items == null || items.Count(i => !ignoreZeroValue || i.Value != "0") < 2;
    }
}

namespace Nop.Services
{
    public static class EnumExtensions
    {
        /// <summary>The enum's values as a select list, with their localized names.</summary>
        public static async Task<SelectList> ToSelectListAsync<TEnum>(this TEnum enumObj, bool markCurrentAsSelected = true) where TEnum : struct
        {
            var localizationService = Nop.Core.Infrastructure.EngineContext.Current.Resolve<ILocalizationService>();
            var values = new List<SelectListItem>();
            foreach (var value in Enum.GetValues(typeof(TEnum)).Cast<TEnum>())
                values.Add(new SelectListItem { Value = Convert.ToInt32(value).ToString(), Text = await localizationService.GetLocalizedEnumAsync(value) });
            return new SelectList(values, "Value", "Text", markCurrentAsSelected ? Convert.ToInt32(enumObj).ToString() : null);
        }
    }
}

namespace Nop.Web.Framework.Mvc
{
    /// <summary>An empty JSON answer.</summary>
    public class NullJsonResult : JsonResult
    {
        public NullJsonResult() : base(null) { }
    }
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    public static class ModelStateExtensions
    {
        /// <summary>The errors of every field, for a grid's error answer.</summary>
        public static object SerializeErrors(this ModelStateDictionary modelState) =>
            modelState.Where(entry => entry.Value.Errors.Any())
                .ToDictionary(entry => entry.Key, entry => entry.Value.Errors.Select(e => e.ErrorMessage).ToArray());
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>Lets the action run only for a customer who has the permission.</summary>
    public class CheckPermissionAttribute : TypeFilterAttribute
    {
        public CheckPermissionAttribute(string permissionSystemName) : base(typeof(CheckPermissionFilter)) =>
            Arguments = [permissionSystemName];

        private class CheckPermissionFilter : IAsyncAuthorizationFilter
        {
            private readonly string _permission;
            private readonly IPermissionService _permissionService;

            public CheckPermissionFilter(string permission, IPermissionService permissionService)
            {
                _permission = permission;
                _permissionService = permissionService;
            }

            public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
            {
                if (!await _permissionService.AuthorizeAsync(_permission))
                    context.Result = new ForbidResult();
            }
        }
    }
}

namespace Nop.Web.Framework.Controllers
{
    /// <summary>Picks the action whose form carries a field with this name (e.g. the button pressed).</summary>
    public class FormValueRequiredAttribute : ActionMethodSelectorAttribute
    {
        private readonly string[] _submitButtonNames;

        public FormValueRequiredAttribute(params string[] submitButtonNames) => _submitButtonNames = submitButtonNames;

        public override bool IsValidForRequest(RouteContext routeContext, Microsoft.AspNetCore.Mvc.Abstractions.ActionDescriptor action)
        {
            var request = routeContext.HttpContext.Request;
            return request.HasFormContentType && _submitButtonNames.Any(name => request.Form.Keys.Any(k => k.Equals(name, StringComparison.InvariantCultureIgnoreCase)));
        }
    }
}

namespace Nop.Web.Framework.Mvc.Routing
{
    /// <summary>A part's own routes; the host maps them at start, highest priority first.</summary>
    public interface IRouteProvider
    {
        void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder);
        int Priority { get; }
    }
}

namespace Nop.Web.Framework.Events
{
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

namespace Nop.Web.Models.Newsletter
{
    public partial record SubscriptionActivationModel : BaseNopModel
    {
        public string Result { get; set; }
    }
}

namespace Nop.Web.Framework.Factories
{
    public interface IAclSupportedModelFactory
    {
        Task PrepareModelCustomerRolesAsync<TModel>(TModel model, string entityName) where TModel : IAclSupportedModel;
    }

    public class AclSupportedModelFactory : IAclSupportedModelFactory
    {
        private readonly Nop.Data.IRepository<Nop.Core.Domain.Customers.CustomerRole> _roleRepository;
        private readonly Nop.Data.IRepository<Nop.Core.Domain.Security.AclRecord> _aclRepository;

        public AclSupportedModelFactory(Nop.Data.IRepository<Nop.Core.Domain.Customers.CustomerRole> roleRepository,
            Nop.Data.IRepository<Nop.Core.Domain.Security.AclRecord> aclRepository)
        {
            _roleRepository = roleRepository;
            _aclRepository = aclRepository;
        }

        /// <summary>Offers the active roles and marks those the entity (the model's Id) is limited to.</summary>
        public Task PrepareModelCustomerRolesAsync<TModel>(TModel model, string entityName) where TModel : IAclSupportedModel
        {
            var entityId = (model as BaseNopEntityModel)?.Id ?? 0;
            if (entityId > 0 && !model.SelectedCustomerRoleIds.Any())
                model.SelectedCustomerRoleIds = _aclRepository.Table.Where(a => a.EntityId == entityId && a.EntityName == entityName)
                    .Select(a => a.CustomerRoleId).ToList();
            model.AvailableCustomerRoles = _roleRepository.Table.Where(r => r.Active).OrderBy(r => r.Name).ToList()
                .Select(r => new SelectListItem { Text = r.Name, Value = r.Id.ToString(), Selected = model.SelectedCustomerRoleIds.Contains(r.Id) }).ToList();
            return Task.CompletedTask;
        }
    }

    public interface ILocalizedModelFactory
    {
        Task<IList<T>> PrepareLocalizedModelsAsync<T>(Func<T, int, Task> configure = null) where T : ILocalizedLocaleModel, new();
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
}

namespace Nop.Web.Areas.Admin.Factories
{
    public interface IBaseAdminModelFactory
    {
        Task PrepareStoresAsync(IList<SelectListItem> items, bool withSpecialDefaultItem = true, string defaultItemText = null);
        Task PrepareEmailAccountsAsync(IList<SelectListItem> items, bool withSpecialDefaultItem = true, string defaultItemText = null, bool loadDefaultItem = true);
    }

    public class BaseAdminModelFactory : IBaseAdminModelFactory
    {
        private readonly IStoreService _storeService;
        private readonly IEmailAccountService _emailAccountService;
        private readonly ILocalizationService _localizationService;

        public BaseAdminModelFactory(IStoreService storeService, IEmailAccountService emailAccountService, ILocalizationService localizationService)
        {
            _storeService = storeService;
            _emailAccountService = emailAccountService;
            _localizationService = localizationService;
        }

        public async Task PrepareStoresAsync(IList<SelectListItem> items, bool withSpecialDefaultItem = true, string defaultItemText = null)
        {
            foreach (var store in await _storeService.GetAllStoresAsync())
                items.Add(new SelectListItem { Value = store.Id.ToString(), Text = store.Name });
            if (withSpecialDefaultItem)
                items.Insert(0, new SelectListItem { Value = "0", Text = defaultItemText ?? await _localizationService.GetResourceAsync("Admin.Common.All") });
        }

        public async Task PrepareEmailAccountsAsync(IList<SelectListItem> items, bool withSpecialDefaultItem = true, string defaultItemText = null, bool loadDefaultItem = true)
        {
            foreach (var account in await _emailAccountService.GetAllEmailAccountsAsync())
                items.Add(new SelectListItem { Value = account.Id.ToString(), Text = $"{account.DisplayName} ({account.Email})" });
            if (loadDefaultItem && withSpecialDefaultItem)
                items.Insert(0, new SelectListItem { Value = "0", Text = defaultItemText ?? await _localizationService.GetResourceAsync("Admin.Common.Select") });
        }
    }
}

namespace Nop.Services.Configuration
{
    public static class NopSettingsDefaults
    {
        public static CacheKey SettingsAllAsDictionaryCacheKey => new("Nop.setting.all.dictionary.", "Nop.setting.");
    }
}
