using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.StickerManager.Models.Admin;

/// <summary>
/// Represents a configuration model for the StickerManager plugin.
/// </summary>
public record ConfigureModel : BaseNopModel
{
    public ConfigureModel()
    {
        AvailableWidgetsTopMenu = new List<SelectListItem>();
    }

    /// <summary>
    /// Gets or sets the active store scope configuration.
    /// </summary>
    public int ActiveStoreScopeConfiguration { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether the plugin (sticker) is enabled or not.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickersSettings.Enabled")]
    public bool Enabled { get; set; }
    /// <summary>
    /// Gets or sets the widget zone name for the top menu widget.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickersSettings.TopMenuWidgetZone")]
    public string TopMenuWidgetZone { get; set; }
    /// <summary>
    /// Gets or sets the collection of available widgets for the top menu.
    /// </summary>
    public IList<SelectListItem> AvailableWidgetsTopMenu { get; set; }
    /// <summary>
    /// Gets or sets the number of items to display per page in pagination.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickersSettings.PageSize")]
    public int PageSize { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether customers are allowed to select the page size for pagination.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickersSettings.AllowCustomersToSelectPageSize")]
    public bool AllowCustomersToSelectPageSize { get; set; }
    /// <summary>
    /// Gets or sets the available page size options for pagination.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickersSettings.PageSizeOptions")]
    public string PageSizeOptions { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether the plugin is registered or not.
    /// </summary>
    public bool IsRegisted { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether to show debug information.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickersSettings.showDebugInfo")]
    public bool showDebugInfo { get; set; }
    /// <summary>
    /// Gets or sets the store URL.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickersSettings.StoreUrl")]
    public string StoreUrl { get; set; }
    /// <summary>
    /// Gets or sets the serial number for the plugin.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickersSettings.SerialNumber")]
    public string SerialNumber { get; set; }
}
