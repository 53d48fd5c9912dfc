/*
 * Renders a Razor view to an HTML string outside a real request. It builds a detached HTTP context
 * over the application's services, finds the view by path, passes the model through view data and
 * captures the view's output in a string writer.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Razor;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Routing;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services;
/// <summary>
/// Service for rendering views to string.
/// </summary>
public class ViewRenderService : IViewRenderService
{
    private readonly IRazorViewEngine _razorViewEngine;
    private readonly ITempDataProvider _tempDataProvider;
    private readonly IServiceProvider _serviceProvider;

    public ViewRenderService(IRazorViewEngine razorViewEngine,
        ITempDataProvider tempDataProvider,
        IServiceProvider serviceProvider)
    {
        _razorViewEngine = razorViewEngine;
        _tempDataProvider = tempDataProvider;
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// Renders a view to string.
    /// </summary>
    /// <param name="viewName">View name.</param>
    /// <param name="model">Model.</param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// The task result contains the Rendered view.
    /// </returns>
    public async Task<string> RenderToStringAsync(string viewName, object model)
    {
        // Razor views resolve their helpers and injected services from RequestServices, so the
        // context must carry the application's provider.
        var httpContext = new DefaultHttpContext { RequestServices = _serviceProvider };
        var actionContext = new ActionContext(httpContext, new RouteData(),
            new ActionDescriptor());
            
        using var sw = new StringWriter();

        // GetView takes a path rather than a view name to search for, and passing false as
        // isMainPage means _ViewStart files are not applied.
        var viewResult = _razorViewEngine.GetView(viewName, viewName, false);

        if (viewResult.View == null)
        {
            // An unknown path stops here rather than rendering an empty string.
            throw new ArgumentNullException($"{viewName} does not match any available view.");
        }

        var viewDictionary = new ViewDataDictionary(new EmptyModelMetadataProvider(),
            new ModelStateDictionary())
        {
            Model = model
        };

        var viewContext = new ViewContext(
            actionContext,
            viewResult.View,
            viewDictionary,
            new TempDataDictionary(actionContext.HttpContext, _tempDataProvider),
            sw,
            new HtmlHelperOptions()
        );

        // The view writes into the string writer as it renders, so the string is read only after
        // the await completes.
        await viewResult.View.RenderAsync(viewContext);
        return sw.ToString();
    }
}
