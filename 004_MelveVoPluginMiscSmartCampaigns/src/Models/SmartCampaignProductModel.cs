/*
 * View models for the campaign admin pages: per-language subject and body, product grid search and
 * paging, report paging, and product rows that also carry the attribute picker data used when a
 * product is added.
 */
using Nop.Core.Domain.Catalog;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Models;

/// <summary>
/// One row per language for the localized Subject and Body, saved by the controller for each posted
/// locale.
/// </summary>
public record SmartCampaignLocalizedModel : ILocalizedLocaleModel
{
    public int LanguageId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Fields.Subject")]
    public string Subject { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Fields.Body")]
    public string Body { get; set; }
}

/// <summary>
/// Limits the product grid to a single campaign.
/// </summary>
public record SmartCampaignProductSearchModel : BaseSearchModel
{
    public int SmartCampaignId { get; set; }
}

public record SmartCampaignProductListModel : BasePagedListModel<SmartCampaignProductModel>
{
}

public record SmartCampaignReportListModel : BasePagedListModel<SmartCampaignReportModel>
{
}

/// <summary>
/// One product attached to a campaign, with display data taken from the catalogue product.
/// </summary>
public record SmartCampaignProductModel : BaseNopEntityModel
{
    public int SmartCampaignId { get; set; }
    public int ProductId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Products.Fields.Product")]
    public string ProductName { get; set; }
    public string ProductSku { get; set; }
    public ProductType ProductType { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Products.Fields.Published")]
    public bool Published { get; set; }
    public bool HasProductAttributes { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Products.Fields.AttributeInfo")]
    public string AttributeInfo { get; set; }
    /// <summary>
    /// Initialized to an empty list, so a new model never holds null; the controller's
    /// ProductAttributes action returns this list as JSON.
    /// </summary>
    public IList<ProductAttributeModel> ProductAttributes { get; set; } = new List<ProductAttributeModel>();

    /// <summary>
    /// One attribute mapping of the product, with the control type that tells the picker how to
    /// render it.
    /// </summary>
    public record ProductAttributeModel : BaseNopEntityModel
    {
        public int ProductAttributeId { get; set; }
        public string Name { get; set; }
        public string TextPrompt { get; set; }
        public bool IsRequired { get; set; }
        public AttributeControlType AttributeControlType { get; set; }
        public IList<ProductAttributeValueModel> Values { get; set; } = new List<ProductAttributeValueModel>();
    }

    /// <summary>
    /// One selectable value; IsPreSelected marks the value to show as chosen first.
    /// </summary>
    public record ProductAttributeValueModel : BaseNopEntityModel
    {
        public string Name { get; set; }
        public string ColorSquaresRgb { get; set; }
        public bool IsPreSelected { get; set; }
    }
}
