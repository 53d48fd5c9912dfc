/*
 * Carries one campaign requirement between admin views and controllers. The chosen property,
 * operator and value are plain strings, and each one is paired with a list of selectable options
 * for a drop-down. The labels for the editable fields are looked up from localized resources by
 * their resource keys.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Models
{
    public record RequirementModel : BaseNopModel
    {
        #region Ctor

        public RequirementModel()
        {
            // Each option list starts empty rather than null, so code that fills the drop-downs
            // can add items without creating the list first.
            AvailableProperties = new List<SelectListItem>();
            AvailableOperators = new List<SelectListItem>();
            AvailableValues = new List<SelectListItem>();
        }

        #endregion

        #region Properties

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Requirements.Property")]
        public string RequirementProperty { get; set; }

        public IList<SelectListItem> AvailableProperties { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Requirements.Operator")]
        public string RequirementOperator { get; set; }

        public IList<SelectListItem> AvailableOperators { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Requirements.Value")]
        public string RequirementValue { get; set; }

        public IList<SelectListItem> AvailableValues { get; set; }

        public bool IsValueComboBox { get; set; }

        public int ExternalId { get; set; }

        public int RequirementId { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Requirements.ForAllCart")]
        public bool ForAllCart { get; set; }

        /// <summary>
        /// This is the only string declared nullable, so a requirement may carry no category.
        /// </summary>
        public string? RequirementCategory { get; set; }

        #endregion
    }
}
