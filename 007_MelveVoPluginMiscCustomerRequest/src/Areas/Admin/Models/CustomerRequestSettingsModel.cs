/*
 * Holds the plugin's settings as edited on the admin form: an enabled switch, a product picture
 * size, a store URL, a serial number, a debug info flag and a registered flag.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models
{
    public record CustomerRequestSettingsModel : BaseNopModel, ISettingsModel
    {
        #region Properties

        /// <summary>
        /// This member is required by ISettingsModel and carries the store scope that the form is
        /// being edited for.
        /// </summary>
        public int ActiveStoreScopeConfiguration { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.Settings.Enabled")]
        public bool Enabled { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.Settings.ProductDetailsPictureSize")]
        public int ProductDetailsPictureSize { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.Settings.StoreUrl")]
        public string StoreUrl { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.Settings.SerialNumber")]
        public string SerialNumber { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.Settings.showDebugInfo")]
        public bool showDebugInfo { get; set; }
        /// <summary>
        /// Unlike the fields above it, this flag has no display name resource.
        /// </summary>
        public bool IsRegisted { get; set; }
        #endregion
    }
}
