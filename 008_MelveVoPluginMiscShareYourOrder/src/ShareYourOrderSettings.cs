/*
 * Holds the plugin's configuration as an ISettings record. This record is injected into the plugin
 * class and the warning consumer. InstallAsync writes its defaults and UninstallAsync deletes it.
 */
using System.ComponentModel.DataAnnotations;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Stores;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.ShareYourOrder
{
    /// <summary>
    /// Represents settings of the "ShareOrder" plugin
    /// </summary>
    public class ShareYourOrderSettings : ISettings
    {
        public bool Enabled { get; set; }
        public bool EnabledFaceBook { get; set; }
        public string FaceBookAppId { get; set; }

        public string Title { get; set; }
        public string SolicitationMessage { get; set; }
        public BonusTypeAdjustment BonusType { get; set; }
        public int RewardPointsValue { get; set; }
        /// <summary>
        /// A list of zone names separated by PluginLog.Separators; GetWidgetZonesAsync splits it
        /// into separate widget zones.
        /// </summary>
        public string WidgetZone { get; set; }
        /// <summary>
        /// When true, the checkout-completed zone is reported in addition to the zones in
        /// WidgetZone.
        /// </summary>
        public bool ShowOnComplitedPage { get; set; }
        /// <summary>
        /// InstallAsync does not set this value, so it starts at 0.
        /// </summary>
        public decimal MinOrderTotalAmount { get; set; }
        public decimal DiscountPercentage { get; set; }
        public decimal DiscountAmount { get; set; }
        public int CouponExpiryTime { get; set; }
        public string CouponPrefix { get; set; }
        public string CouponSufix { get; set; }
        public bool ShowProductPrice { get; set; }
        public PictureTypeAdjustment PictureType { get; set; }
        public string ImageUrl { get; set; }
        public bool SendShortDescription { get; set; }
        public bool SendFullDescription { get; set; }
        public string SerialNumber { get; set; }
        public bool showDebugInfo { get; set; }
        public bool ShowForPaidOrder { get; set; }
    }
}
