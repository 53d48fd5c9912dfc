/*
 * Holds one language's version of a sticker record's text fields for the admin area. LanguageId
 * marks the language, and each string property carries that language's value for one field. Each
 * field's label comes from the named locale resource key in its display-name attribute.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.StickerManager.Models.Admin;

/// <summary>
/// Represents a sticker record localized model
/// </summary>
public class StickerRecordLocalizedModel : ILocalizedLocaleModel
{
    /// <summary>
    /// Required by ILocalizedLocaleModel so that a set of these models can hold one entry per
    /// language.
    /// </summary>
    public int LanguageId { get; set; }

    /// <summary>
    /// The display label is read from this resource key, so the key has to be present among the
    /// plugin's locale resources.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.Name")]
    public string Name { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.Description")]
    public string Description { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.MetaKeywords")]
    public string MetaKeywords { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.MetaDescription")]
    public string MetaDescription { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.MetaTitle")]
    public string MetaTitle { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.TextMessage")]
    public string TextMessage { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.TopMenuName")]
    public string TopMenuName { get; set; }
}
