/*
 * View models for the admin attribute and attribute-value pages, each with a list of per-language
 * entries, plus search models that carry the parent id used to filter grids, and the paged list
 * that the value grid returns. NopResourceDisplayName keys give the field labels.
 * RequestTypeController binds these on post, maps them to entities with ToEntity, and saves each
 * Locales entry as localized values.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Domain.Catalog;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models;

/// <summary>
/// Represents a request type attribute model
/// </summary>
public record RequestTypeAttributeModel : BaseNopEntityModel, ILocalizedModel<RequestTypeAttributeLocalizedModel>
{
    /// <summary>
    /// Collections and nested models are created up front, so the factory and the views can fill
    /// them without null checks.
    /// </summary>
    public RequestTypeAttributeModel()
    {
        Locales = new List<RequestTypeAttributeLocalizedModel>();
        ConditionModel = new ConditionModel();
        RequestTypeAttributeValueSearchModel = new RequestTypeAttributeValueSearchModel();
    }

    /// <summary>
    /// The parent request type; AttributeCreate refuses to save if it does not exist.
    /// </summary>
    public int RequestTypeId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestTypeAttribute.Fields.Name")]
    public string Name { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestTypeAttribute.Fields.IsRequired")]
    public bool IsRequired { get; set; }

    /// <summary>
    /// The control type is held as its integer id; AttributeControlTypeName carries a readable name
    /// for display.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestTypeAttribute.Fields.AttributeControlType")]
    public int AttributeControlTypeId { get; set; }
    public string AttributeControlTypeName { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestTypeAttribute.Fields.DisplayOrder")]
    public int DisplayOrder { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestTypeAttribute.Fields.ValidationMinLength")]
    public int? ValidationMinLength { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestTypeAttribute.Fields.ValidationMaxLength")]
    public int? ValidationMaxLength { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestTypeAttribute.Fields.ValidationFileAllowedExtensions")]
    public string ValidationFileAllowedExtensions { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestTypeAttribute.Fields.ValidationFileMaximumSize")]
    public int? ValidationFileMaximumSize { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestTypeAttribute.Fields.DefaultValue")]
    public string DefaultValue { get; set; }

    public bool ConditionAllowed { get; set; }
    /// <summary>
    /// On edit, this is passed to SaveConditionAttributesAsync; the chosen condition values are
    /// read from the raw form, not from this model.
    /// </summary>
    public ConditionModel ConditionModel { get; set; }

    /// <summary>
    /// Embedded so the attribute edit page can host the grid of this attribute's values.
    /// </summary>
    public RequestTypeAttributeValueSearchModel RequestTypeAttributeValueSearchModel { get; set; }

    public IList<RequestTypeAttributeLocalizedModel> Locales { get; set; }
}

/// <summary>
/// One entry per language; LanguageId selects which localized Name and DefaultValue are written.
/// </summary>
public class RequestTypeAttributeLocalizedModel : ILocalizedLocaleModel
{
    public int LanguageId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestTypeAttribute.Fields.Name")]
    public string Name { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestTypeAttribute.Fields.DefaultValue")]
    public string DefaultValue { get; set; }
}

public record RequestTypeAttributeSearchModel : BaseSearchModel
{
    /// <summary>
    /// Filters the attribute grid to a single request type.
    /// </summary>
    public int RequestTypeId { get; set; }
}

/// <summary>
/// Represents an attribute a request type attribute may be shown on the condition of
/// </summary>
public record AttributeConditionModel : BaseNopEntityModel
{
    public string Name { get; set; }
    public AttributeControlType AttributeControlType { get; set; }
    /// <summary>
    /// The choices offered for the condition attribute, shown as select items.
    /// </summary>
    public IList<SelectListItem> Values { get; set; }
}

/// <summary>
/// Represents a request type attribute value model
/// </summary>
public record RequestTypeAttributeValueModel : BaseNopEntityModel, ILocalizedModel<RequestTypeAttributeValueLocalizedModel>
{
    public RequestTypeAttributeValueModel()
    {
        Locales = new List<RequestTypeAttributeValueLocalizedModel>();
    }

    /// <summary>
    /// The parent attribute; ValuePopup returns to the request type list if it is not found.
    /// </summary>
    public int RequestTypeAttributeId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestTypeAttributeValue.Fields.Name")]
    public string Name { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestTypeAttributeValue.Fields.ColorSquaresRgb")]
    public string ColorSquaresRgb { get; set; }
    public bool DisplayColorSquaresRgb { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestTypeAttributeValue.Fields.IsPreSelected")]
    public bool IsPreSelected { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestTypeAttributeValue.Fields.DisplayOrder")]
    public int DisplayOrder { get; set; }

    public IList<RequestTypeAttributeValueLocalizedModel> Locales { get; set; }
}

public class RequestTypeAttributeValueLocalizedModel : ILocalizedLocaleModel
{
    public int LanguageId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestTypeAttributeValue.Fields.Name")]
    public string Name { get; set; }
}

/// <summary>
/// Filters the value grid to a single attribute.
/// </summary>
public record RequestTypeAttributeValueSearchModel : BaseSearchModel
{
    public int RequestTypeAttributeId { get; set; }
}

/// <summary>
/// The paged result that ValueList returns to the grid as JSON.
/// </summary>
public record RequestTypeAttributeValueListModel : BasePagedListModel<RequestTypeAttributeValueModel>
{
}
