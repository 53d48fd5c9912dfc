/*
 * Backs an admin pop-up form for one condition of a request type. Each chosen condition part is
 * kept as an int id beside a list of select options for it. RequestTypeId and ConditionGroupId
 * carry the owning request type and group.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models;

public record RequestTypeConditionPopUpModel : BaseNopEntityModel
{
    /// <summary>
    /// Starts every option list empty rather than null, so a view can loop over them before any
    /// options are filled in.
    /// </summary>
    public RequestTypeConditionPopUpModel()
    {
        AvailableConditionTypes = new List<SelectListItem>();
        AvailableConditionProperties = new List<SelectListItem>();
        AvailableConditionOperators = new List<SelectListItem>();
        AvailableConditionValues = new List<SelectListItem>();
    }
    /// <summary>
    /// These are plain ints with no validation attributes, so model binding leaves them at zero
    /// when a value is not posted.
    /// </summary>
    public int RequestTypeId { get; set; }
    public int ConditionGroupId { get; set; }

    //Condition
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestTypeCondition.Fields.ConditionType")]
    public int ConditionTypeId { get; set; }
    public IList<SelectListItem> AvailableConditionTypes { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestTypeCondition.Fields.ConditionProperty")]
    public int ConditionPropertyId { get; set; }
    public IList<SelectListItem> AvailableConditionProperties { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestTypeCondition.Fields.ConditionOperator")]
    public int ConditionOperatorId { get; set; }
    public IList<SelectListItem> AvailableConditionOperators { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestTypeCondition.Fields.ConditionValueId")]
    public int ConditionValueId { get; set; }
    public IList<SelectListItem> AvailableConditionValues { get; set; }
    public bool ConditionValueComboBox { get; set; }

    /// <summary>
    /// Uses the same display resource key as ConditionValueId, so both fields show the same label.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestTypeCondition.Fields.ConditionValueId")]
    public string ConditionValue { get; set; }
}
