/*
 * Admin grid models for the categories linked to a request type and for the conditions attached to
 * it. Each list model is the paged container of its row record. The search model carries the
 * request type whose category rows are wanted. Rows keep both ids and display texts, such as
 * CategoryId beside Category and ConditionTypeId beside ConditionType.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models;

/// <summary>
/// Represents a request type category model
/// </summary>
public record RequestTypeCategoryModel : BaseNopEntityModel
{
    public int RequestTypeId { get; set; }
    public int CategoryId { get; set; }

    [NopResourceDisplayName("Admin.Catalog.Categories.Fields.Name")]
    public string Category { get; set; }

    [NopResourceDisplayName("Admin.Catalog.Categories.Fields.Published")]
    public bool Published { get; set; }
}

public record RequestTypeCategorySearchModel : BaseSearchModel
{
    /// <summary>
    /// Limits the category grid to the rows of this one request type.
    /// </summary>
    public int RequestTypeId { get; set; }
}

public record RequestTypeCategoryListModel : BasePagedListModel<RequestTypeCategoryModel>
{
}

/// <summary>
/// Represents a row of the request type condition grid
/// </summary>
public record RequestTypeConditionModel : BaseNopEntityModel
{
    public int RequestTypeId { get; set; }
    public int ConditionGroupId { get; set; }
    public int ConditionTypeId { get; set; }
    public string ConditionType { get; set; }
    public int ConditionPropertyId { get; set; }
    public string ConditionProperty { get; set; }
    public int ConditionOperatorId { get; set; }
    public string ConditionOperator { get; set; }
    public int ConditionValueId { get; set; }
    public string ConditionValue { get; set; }
}

public record RequestTypeConditionListModel : BasePagedListModel<RequestTypeConditionModel>
{
}
