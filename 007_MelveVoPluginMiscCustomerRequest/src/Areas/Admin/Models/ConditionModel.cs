/*
 * Holds the admin condition settings for an attribute: an on/off flag, the chosen attribute's id
 * and the list of attributes a condition can be built from.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models
{
    /// <summary>
    /// Represents a condition model
    /// </summary>
    public record ConditionModel : BaseNopEntityModel
    {
        #region Ctor

        public ConditionModel()
        {
            // Starting with an empty list means code that reads or adds to ConditionAttributes
            // needs no null check.
            ConditionAttributes = new List<AttributeConditionModel>();
        }

        #endregion

        #region Properties

        [NopResourceDisplayName("Admin.Catalog.Attributes.CheckoutAttributes.Condition.EnableCondition")]
        public bool EnableCondition { get; set; }

        [NopResourceDisplayName("Admin.Catalog.Attributes.CheckoutAttributes.Condition.Attributes")]
        public int SelectedAttributeId { get; set; }
        public IList<AttributeConditionModel> ConditionAttributes { get; set; }

        #endregion
    }
}
