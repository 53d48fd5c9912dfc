// Host stand-in: admin permission filter, list helpers and model-state errors, written from the parts' callers.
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

namespace Nop.Web.Models.Newsletter
{
    public partial record SubscriptionActivationModel : BaseNopModel
    {
        public string Result { get; set; }
    }
}

namespace Nop.Services.Configuration
{
    public static class NopSettingsDefaults
    {
        public static CacheKey SettingsAllAsDictionaryCacheKey => new("Nop.setting.all.dictionary.", "Nop.setting.");
    }
}
