/*
 * Checks an admin sticker model before saving: SystemName must be present and both picture widths
 * must be zero or more, each failure showing a localized message.
 */
using FluentValidation;
using Nop.Services.Localization;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Validators;
using MelveVo.Plugin.Misc.StickerManager.Models.Admin;

namespace MelveVo.Plugin.Misc.StickerManager.Validators.Admin;

/// <summary>
/// Represents a sticker model validator
/// </summary>
public class StickerValidator : BaseNopValidator<StickerRecordModel>
{
    public StickerValidator(ILocalizationService localizationService)
    {
        // NotNull rejects only null, so an empty string passes. The message reuses the product
        // attribute name-required resource.
        RuleFor(model => model.SystemName).NotNull().WithMessageAwait(localizationService.GetResourceAsync("Admin.Catalog.Attributes.ProductAttributes.Fields.Name.Required"));

        // Zero is accepted and only negative widths fail, for example -1.
        RuleFor(model => model.BigPictureWidth).GreaterThanOrEqualTo(0).WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.MelveVo.StickerManager.Big.PictureWidth.Required"));

        RuleFor(model => model.SmallPictureWidth).GreaterThanOrEqualTo(0).WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.MelveVo.StickerManager.Small.PictureWidth.Required"));
    }
}
