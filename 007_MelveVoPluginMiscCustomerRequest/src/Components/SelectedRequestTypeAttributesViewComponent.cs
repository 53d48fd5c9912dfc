/*
 * Renders the chosen attributes of a request type. IRequestTypeAttributeFormatter formats the
 * attribute XML for the given RequestType, and the result goes to the selected-attributes view,
 * whose path ResolveViewPathHelper resolves.
 */
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using MelveVo.Plugin.Misc.CustomerRequests.Helpers;
using MelveVo.Plugin.Misc.CustomerRequests.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework.Components;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.CustomerRequests.Components;

public class SelectedRequestTypeAttributesViewComponent : NopViewComponent
{
    private readonly IRequestTypeAttributeFormatter _requestTypeAttributeFormatter;

    public SelectedRequestTypeAttributesViewComponent(IRequestTypeAttributeFormatter requestTypeAttributeFormatter)
    {
        _requestTypeAttributeFormatter = requestTypeAttributeFormatter;
    }

    public async Task<IViewComponentResult> InvokeAsync(RequestType requestType, string attributeXml)
    {
        // Passes an empty third argument and true for both trailing flags; these are positional,
        // so their order must match the formatter's signature.
        var attributes = await _requestTypeAttributeFormatter.FormatAttributesAsync(requestType, attributeXml, "", true, true);
        var viewPath = await ResolveViewPathHelper.GetThemesPathAsync(DefaultValueProduct.RENDER_SELECTED_CUSTOM_REQUEST_TYPE_ATTRIBUTES_VIEW_PATH);
        return View(viewPath, attributes);
    }
}
