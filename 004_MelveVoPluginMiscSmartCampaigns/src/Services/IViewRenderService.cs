/*
 * Declares one async operation that renders a named view with a model and returns the output as a
 * string.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Web.Framework.Models.Extensions;
using System.Threading.Tasks;


namespace MelveVo.Plugin.Misc.SmartCampaigns.Services
{
    public interface IViewRenderService
    {
        /// <summary>
        /// Callers await the Task to get the rendered text.
        /// </summary>
        Task<string> RenderToStringAsync(string viewName, object model);

    }
}
