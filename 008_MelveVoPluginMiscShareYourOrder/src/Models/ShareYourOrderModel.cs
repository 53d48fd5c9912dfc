/*
 * A nopCommerce view model holding what is needed to share an order: the bonus type, order id,
 * store details, Facebook settings and page metadata, plus format templates for the discount and
 * reward-points texts.
 */
using Nop.Web.Framework.Models;
using System;

namespace MelveVo.Plugin.Misc.ShareYourOrder.Models
{
    public record ShareYourOrderModel : BaseNopModel, IEquatable<ShareYourOrderModel>
    {
        #region Ctor

        public ShareYourOrderModel() { }

        #endregion
        #region Properties

        /// <summary>
        /// Composite format string where argument 0 fills the network slot and argument 1 the order
        /// id.
        /// </summary>
        public const string DiscountTextTemplate = "[Network]: {0}/[Order Id]: {1}";

        /// <summary>
        /// Defined from DiscountTextTemplate, so both texts always share one format and editing
        /// that constant changes both.
        /// </summary>
        public const string RewardPointsTextTemplate = DiscountTextTemplate;

        public BonusTypeAdjustment BonusType { get; set; }

        public int OrderId { get; set; }

        public string SolicitationMessage { get; set; }

        public string StoreUrl { get; set; }

        public string StoreName { get; set; }

        public bool EnabledFaceBook { get; set; }

        public string FaceBookAppId { get; set; }

        //Metadata FaceBook
        public string Title { get; set; }

        public string Url { get; set; }

        public string Image { get; set; }

        public string Description { get; set; }

        #endregion
    }
}
