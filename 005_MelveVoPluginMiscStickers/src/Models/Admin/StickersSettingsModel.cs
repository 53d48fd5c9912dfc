/*
 * Carries the plugin's settings between the admin settings form and its controller. Each property
 * with a NopResourceDisplayName takes its form label from that localization resource key, and
 * properties without one get no localized caption.
 */
using Nop.Web.Framework;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.Stickers.Models.Admin
{
    public record StickersSettingsModel : BaseNopModel
    {
        /// <summary>
        /// Store whose settings are being edited; by nopCommerce convention 0 means the shared
        /// all-stores scope.
        /// </summary>
        public int ActiveStoreScopeConfiguration { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickersSettings.Enabled")]
        public bool Enabled { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickersSettings.showDebugInfo")]
        public bool showDebugInfo { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickersSettings.StoreUrl")]
        public string StoreUrl { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickersSettings.SerialNumber")]
        public string SerialNumber { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickersSettings.PageSize")]
        public int PageSize { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickersSettings.AllowCustomersToSelectPageSize")]
        public bool AllowCustomersToSelectPageSize { get; set; }

        /// <summary>
        /// Held as one string rather than a list, and nothing in this model parses or validates it.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickersSettings.PageSizeOptions")]
        public string PageSizeOptions { get; set; }
        
        /// <summary>
        /// Has no resource display name, unlike the other form fields.
        /// </summary>
        public bool IsRegisted { get; set; }
    }
}
