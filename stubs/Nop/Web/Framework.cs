// Host stand-in: the MVC framework the parts build on (models, controllers, filters, view components), written from the parts' callers.
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding.Metadata;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Framework.Models;

namespace Nop.Web.Framework
{
    public static class AreaNames
    {
        public const string Admin = "Admin";
        public const string ADMIN = Admin;
    }
}

namespace Nop.Web.Framework.Models
{
    public partial record BaseNopModel
    {
        public Dictionary<string, string> CustomProperties { get; set; } = new();
    }

    public partial record BaseNopEntityModel : BaseNopModel
    {
        public virtual int Id { get; set; }
    }

    public interface ISettingsModel
    {
        int ActiveStoreScopeConfiguration { get; set; }
    }

    public interface ILocalizedModel { }

    public interface ILocalizedModel<TLocalizedModel> : ILocalizedModel
    {
        IList<TLocalizedModel> Locales { get; set; }
    }

    public interface ILocalizedLocaleModel
    {
        int LanguageId { get; set; }
    }
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    /// <summary>Names a model property by a locale resource.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NopResourceDisplayNameAttribute : Attribute
    {
        public NopResourceDisplayNameAttribute(string resourceKey) => ResourceKey = resourceKey;

        public string ResourceKey { get; }
    }

    /// <summary>Gives a property with a resource name its localized display name and keeps the attribute for hints.</summary>
    public class NopMetadataProvider : IDisplayMetadataProvider
    {
        public void CreateDisplayMetadata(DisplayMetadataProviderContext context)
        {
            var attribute = context.Attributes.OfType<NopResourceDisplayNameAttribute>().FirstOrDefault();
            if (attribute == null)
                return;
            context.DisplayMetadata.AdditionalValues["DisplayHintAttribute"] = attribute;
            context.DisplayMetadata.DisplayName = () => EngineContext.Current.Resolve<ILocalizationService>().GetResource(attribute.ResourceKey);
        }
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>Lets only those with access to the admin area in.</summary>
    public class AuthorizeAdminAttribute : TypeFilterAttribute
    {
        public AuthorizeAdminAttribute() : base(typeof(AuthorizeAdminFilter)) { }

        private class AuthorizeAdminFilter : IAsyncAuthorizationFilter
        {
            private readonly IPermissionService _permissionService;

            public AuthorizeAdminFilter(IPermissionService permissionService) => _permissionService = permissionService;

            /// <summary>
            /// A denied user gets ForbidResult here, where nopCommerce's filter answers with a
            /// challenge.
            /// </summary>
            public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
            {
                if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.AccessAdminPanel))
                    context.Result = new ForbidResult();
            }
        }
    }

    /// <summary>Asks for a secured connection; the stand-in serves plain loopback HTTP, so it asks for nothing.</summary>
    public class HttpsRequirementAttribute : Attribute, IFilterMetadata
    {
        public HttpsRequirementAttribute() { }

        public HttpsRequirementAttribute(Nop.Web.Framework.Security.SslRequirement sslRequirement) { }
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

namespace Nop.Web.Framework.Controllers
{
    public abstract class BaseController : Controller
    {
        /// <summary>
        /// Forbid() replaces nopCommerce's redirect to the admin access-denied page.
        /// </summary>
        protected virtual IActionResult AccessDeniedView() => Forbid();

        /// <summary>The error answer of a grid's call.</summary>
        protected JsonResult ErrorJson(object errors) => Json(new { error = errors });

        /// <summary>Shows the admin an edit link on the public page (kept for the layout).</summary>
        protected virtual void DisplayEditLink(string editPageUrl) => HttpContext.Items["nop.EditPageUrl"] = editPageUrl;

        /// <summary>
        /// Fixed English text, where nopCommerce uses a localized resource.
        /// </summary>
        protected virtual AccessDeniedJsonResult AccessDeniedDataTablesJson() =>
            new(new { error = "You do not have permission to perform the selected operation." });

        protected virtual Task<string> RenderPartialViewToStringAsync(string viewName, object model) =>
            Task.FromResult(RenderPartialViewToString(viewName, model));

        /// <summary>Renders a view without its layout to text.</summary>
        protected virtual string RenderPartialViewToString(string viewName, object model)
        {
            ViewData.Model = model;
            var engine = HttpContext.RequestServices.GetRequiredService<Microsoft.AspNetCore.Mvc.ViewEngines.ICompositeViewEngine>();
            var result = engine.GetView(null, viewName, false);
            if (!result.Success)
                result = engine.FindView(ControllerContext, viewName, false);
            using var writer = new StringWriter();
            var context = new Microsoft.AspNetCore.Mvc.Rendering.ViewContext(ControllerContext, result.View, ViewData, TempData, writer, new Microsoft.AspNetCore.Mvc.ViewFeatures.HtmlHelperOptions());
            result.View.RenderAsync(context).GetAwaiter().GetResult();
            return writer.ToString();
        }

        protected virtual void AddLocales<TLocalizedModelLocal>(ILanguageService languageService, IList<TLocalizedModelLocal> locales,
            Action<TLocalizedModelLocal, int> configure = null) where TLocalizedModelLocal : ILocalizedLocaleModel, new()
        {
            foreach (var language in languageService.GetAllLanguages(true))
            {
                var locale = new TLocalizedModelLocal { LanguageId = language.Id };
                configure?.Invoke(locale, locale.LanguageId);
                locales.Add(locale);
            }
        }

        protected virtual async Task AddLocalesAsync<TLocalizedModelLocal>(ILanguageService languageService,
            IList<TLocalizedModelLocal> locales, Func<TLocalizedModelLocal, int, Task> configure)
            where TLocalizedModelLocal : ILocalizedLocaleModel, new()
        {
            foreach (var language in await languageService.GetAllLanguagesAsync(true))
            {
                var locale = new TLocalizedModelLocal { LanguageId = language.Id };
                if (configure != null)
                    await configure(locale, locale.LanguageId);
                locales.Add(locale);
            }
        }
    }

    public abstract class BasePluginController : BaseController { }

    /// <summary>A grid's access-denied answer; the async-era callers await it.</summary>
    public class AccessDeniedJsonResult : JsonResult
    {
        public AccessDeniedJsonResult(object value) : base(value) { }

        public System.Runtime.CompilerServices.TaskAwaiter<IActionResult> GetAwaiter() => Task.FromResult<IActionResult>(this).GetAwaiter();
    }

    /// <summary>Chooses the action only for a posted form holding a field of one of the given names (the button pressed).</summary>
    public class FormValueRequiredAttribute : Microsoft.AspNetCore.Mvc.ActionConstraints.ActionMethodSelectorAttribute
    {
        private readonly string[] _submitButtonNames;

        /// <summary>
        /// Field names are matched exactly only; nopCommerce's version can also match them by
        /// prefix.
        /// </summary>
        public FormValueRequiredAttribute(params string[] submitButtonNames) => _submitButtonNames = submitButtonNames;

        public override bool IsValidForRequest(Microsoft.AspNetCore.Routing.RouteContext routeContext, Microsoft.AspNetCore.Mvc.Abstractions.ActionDescriptor action)
        {
            var request = routeContext.HttpContext.Request;
            return request.HasFormContentType && _submitButtonNames.Any(name => request.Form.ContainsKey(name));
        }
    }

    /// <summary>Asks an admin form post for the antiforgery token the form tag helper writes.</summary>
    public class AdminAntiForgeryAttribute : ValidateAntiForgeryTokenAttribute
    {
        /// <summary>
        /// The ignore argument is discarded, so validation always runs; in nopCommerce, ignore set
        /// to true skips the check.
        /// </summary>
        public AdminAntiForgeryAttribute(bool ignore = false) { }
    }

    /// <summary>Sets an action's bool parameter from whether the posted form has a field of the given name.</summary>
    public class ParameterBasedOnFormNameAttribute : ActionFilterAttribute
    {
        private readonly string _formKeyName;
        private readonly string _actionParameterName;

        public ParameterBasedOnFormNameAttribute(string formKeyName, string actionParameterName)
        {
            _formKeyName = formKeyName;
            _actionParameterName = actionParameterName;
        }

        public override void OnActionExecuting(ActionExecutingContext context) =>
            context.ActionArguments[_actionParameterName] = context.HttpContext.Request.HasFormContentType &&
                                                            context.HttpContext.Request.Form.ContainsKey(_formKeyName);
    }

}

namespace Nop.Web.Areas.Admin.Controllers
{
    [Area(Nop.Web.Framework.AreaNames.Admin)]
    [Nop.Web.Framework.Mvc.Filters.AuthorizeAdmin]
    public abstract class BaseAdminController : Nop.Web.Framework.Controllers.BaseController { }
}

namespace Nop.Web.Controllers
{
    public abstract class BasePublicController : Nop.Web.Framework.Controllers.BaseController
    {
        protected virtual IActionResult InvokeHttp404() => NotFound();
    }
}

namespace Nop.Web.Framework.Components
{
    public abstract class NopViewComponent : ViewComponent { }
}

namespace Nop.Web.Framework.Themes
{
    public interface IThemeContext
    {
        string WorkingThemeName { get; }
        Task<string> GetWorkingThemeNameAsync() => Task.FromResult(WorkingThemeName);
    }

    /// <summary>The stand-in has one theme.</summary>
    public class ThemeContext : IThemeContext
    {
        public string WorkingThemeName => "DefaultClean";
    }
}

namespace Nop.Web.Framework.Infrastructure
{
    /// <summary>The public widget zones the host's pages render.</summary>
    public static class PublicWidgetZones
    {
        public static string HeadHtmlTag => "head_html_tag";
        public static string HeaderMenuBefore => "header_menu_before";
    }
}
