using Microsoft.AspNetCore.Mvc.ModelBinding;
using Nop.Core;
using Nop.Web.Framework.Models;
using Nop.Web.Models.Catalog;

namespace MelveVo.Plugin.Misc.StickerManager.Models;

/// <summary>
/// Represents the view model representing a virtual category, including its metadata and product listing.
/// </summary>
public record VirtualCategoryModel : BaseNopEntityModel
{
    /// <summary>
    /// Gets or sets the system name of the category.
    /// </summary>
    public string SystemName { get; set; }
    /// <summary>
    /// Gets or sets the display name of the category.
    /// </summary>
    public string Name { get; set; }
    /// <summary>
    /// Gets or sets the description of the category.
    /// </summary>
    public string Description { get; set; }
    /// <summary>
    /// Gets or sets the meta keywords for the category page.
    /// </summary>
    public string MetaKeywords { get; set; }
    /// <summary>
    /// Gets or sets the meta description for the category page.
    /// </summary>
    public string MetaDescription { get; set; }
    /// <summary>
    /// Gets or sets the meta title for the category page.
    /// </summary>
    public string MetaTitle { get; set; }
    /// <summary>
    /// Gets or sets the model containing the catalog products to be displayed in this category.
    /// </summary>
    public CatalogProductsModel CatalogProductsModel { get; set; }

    public VirtualCategoryModel()
    {
        CatalogProductsModel = new();
    }
}
