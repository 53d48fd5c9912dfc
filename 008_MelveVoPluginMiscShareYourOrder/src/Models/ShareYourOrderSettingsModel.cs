/*
 * Holds the values of the plugin's admin configuration form for one store scope, in the
 * multi-store settings shape nopCommerce uses. Each editable setting is paired with a bool
 * _OverrideForStore flag, and ActiveStoreScopeConfiguration names the store scope being edited.
 * Dropdown settings keep their selected value as a string next to a list of SelectListItem
 * options. Title and SolicitationMessage are repeated per language in Locales. The constructor
 * creates all three lists empty, so the code building the form must fill the options and locale
 * entries before the view renders.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.ShareYourOrder.Models
{
    /// <summary>
    /// Declared as a record because BaseNopModel is one. ILocalizedModel ties this model to
    /// ShareYourOrderLocalizedModel as its per-language entry type.
    /// </summary>
    public record ShareYourOrderSettingsModel : BaseNopModel, ISettingsModel, ILocalizedModel<ShareYourOrderSettingsModel.ShareYourOrderLocalizedModel>
    {
        #region Ctor
        /// <summary>
        /// Starting every list empty lets a view enumerate it without a null check. Model binding
        /// can still replace these lists on post.
        /// </summary>
        public ShareYourOrderSettingsModel()
        {
            PictureTypeValues = new List<SelectListItem>();
            BonusTypeValues = new List<SelectListItem>();
            Locales = new List<ShareYourOrderLocalizedModel>();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Zero is the usual nopCommerce value for editing the defaults shared by all stores. A
        /// nonzero value is a store id, and the override flags then apply to that store.
        /// </summary>
        public int ActiveStoreScopeConfiguration { get; set; }

        /// <summary>
        /// Has no display resource and no override flag, so it is not edited as a per-store
        /// setting.
        /// </summary>
        public bool IsRegisted { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ShareYourOrder.Enabled")]
        public bool Enabled { get; set; }
        /// <summary>
        /// Under the nopCommerce settings convention, true means Enabled is kept for the store in
        /// ActiveStoreScopeConfiguration. False leaves that store on the shared value.
        /// </summary>
        public bool Enabled_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ShareYourOrder.FaceBookAppId")]
        public string FaceBookAppId { get; set; }
        public bool FaceBookAppId_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ShareYourOrder.EnabledFaceBook")]
        public bool EnabledFaceBook { get; set; }
        public bool EnabledFaceBook_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ShareYourOrder.BonusType")]
        public string BonusType { get; set; }
        /// <summary>
        /// Supplies the options for BonusType. It is never posted back as a setting, so it needs
        /// filling again before the form is shown again.
        /// </summary>
        public IList<SelectListItem> BonusTypeValues { get; set; }
        public bool BonusType_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ShareYourOrder.RewardPointsValue")]
        public int RewardPointsValue { get; set; }
        public bool RewardPointsValue_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ShareYourOrder.WidgetZone")]
        public string WidgetZone { get; set; }
        public bool WidgetZone_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ShareYourOrder.MinOrderTotalAmount")]
        public decimal MinOrderTotalAmount { get; set; }
        public bool MinOrderTotalAmount_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ShareYourOrder.ShowOnComplitedPage")]
        public bool ShowOnComplitedPage { get; set; }
        public bool ShowOnComplitedPage_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ShareYourOrder.DiscountPercentage")]
        public decimal DiscountPercentage { get; set; }
        public bool DiscountPercentage_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ShareYourOrder.DiscountAmount")]
        public decimal DiscountAmount { get; set; }
        public bool DiscountAmount_OverrideForStore { get; set; }

        /// <summary>
        /// Carries no display resource and no override flag. It is not one of the scoped settings.
        /// </summary>
        public string PrimaryStoreCurrencyCode { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ShareYourOrder.CouponExpiryTime")]
        public int CouponExpiryTime { get; set; }
        public bool CouponExpiryTime_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ShareYourOrder.CouponPrefix")]
        public string CouponPrefix { get; set; }
        public bool CouponPrefix_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ShareYourOrder.CouponSufix")]
        public string CouponSufix { get; set; }
        public bool CouponSufix_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ShareYourOrder.ShowProductPrice")]
        public bool ShowProductPrice { get; set; }
        public bool ShowProductPrice_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ShareYourOrder.PictureType")]
        public string PictureType { get; set; }
        public IList<SelectListItem> PictureTypeValues { get; set; }
        public bool PictureType_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ShareYourOrder.ImageUrl")]
        public string ImageUrl { get; set; }
        public bool ImageUrl_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ShareYourOrder.SendShortDescription")]
        public bool SendShortDescription { get; set; }
        public bool SendShortDescription_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ShareYourOrder.SendFullDescription")]
        public bool SendFullDescription { get; set; }
        public bool SendFullDescription_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ShareYourOrder.ShowForPaidOrder")]
        public bool ShowForPaidOrder { get; set; }
        public bool ShowForPaidOrder_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ShareYourOrder.Title")]
        public string Title { get; set; }
        public bool Title_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ShareYourOrder.SolicitationMessage")]
        public string SolicitationMessage { get; set; }
        public bool SolicitationMessage_OverrideForStore { get; set; }

        /// <summary>
        /// Unlike most settings here, SerialNumber, StoreUrl and showDebugInfo have no
        /// _OverrideForStore flag. They therefore have a single value across store scopes.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ShareYourOrder.SerialNumber")]
        public string SerialNumber { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ShareYourOrder.StoreUrl")]
        public string StoreUrl { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ShareYourOrder.showDebugInfo")]
        public bool showDebugInfo { get; set; }

        /// <summary>
        /// Expected to hold one entry per language, each matched by its LanguageId.
        /// </summary>
        public IList<ShareYourOrderLocalizedModel> Locales { get; set; }
        #endregion

        #region Nested classes
        /// <summary>
        /// Carries only the two text settings that vary by language. Their labels reuse the
        /// resource keys of the matching top-level properties.
        /// </summary>
        public class ShareYourOrderLocalizedModel : ILocalizedLocaleModel
        {
            public int LanguageId { get; set; }

            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ShareYourOrder.Title")]
            public string Title { get; set; }

            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ShareYourOrder.SolicitationMessage")]
            public string SolicitationMessage { get; set; }
        }
        #endregion
    }
}
