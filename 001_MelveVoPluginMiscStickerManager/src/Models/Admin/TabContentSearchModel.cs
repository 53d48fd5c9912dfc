/*
 * Carries search parameters for tab content tied to a product, category or manufacturer, where
 * EntityGroup and EntityId together pick the entity.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.StickerManager.Models.Admin;

/// <summary>
/// Represents a tab content search model
/// </summary>
public record TabContentSearchModel : BaseSearchModel
{

    /// <summary>
    /// These mirror the StickerManagerEntityGroup values, so the strings set in EntityGroup match
    /// the shared group names.
    /// </summary>
    public const string EntityGroupProducts = StickerManagerEntityGroup.Product;
    public const string EntityGroupCategories = StickerManagerEntityGroup.Category;
    public const string EntityGroupManufacturers = StickerManagerEntityGroup.Manufacturer;

    #region Properties

    public string EntityGroup { get; set; }

    public int EntityId { get; set; }

    public string FormId { get; set; }

    #endregion
}
