/*
 * Validates the sticker edit form: a system name must be present and both picture widths must be
 * zero or greater. Each failing rule shows a message looked up from the localization service when
 * the validator is built.
 */
using FluentValidation;

using Nop.Services.Localization;

using Nop.Web.Framework.Validators;

using MelveVo.Plugin.Misc.Stickers.Models.Admin;



namespace MelveVo.Plugin.Misc.Stickers.Validators.Admin

{

    public class StickerValidator : BaseNopValidator<StickerRecordModel>

    {

        public StickerValidator(ILocalizationService localizationService)

        {

            // NotNull lets an empty string through; only a missing value fails this rule.
            RuleFor(model => model.SystemName).NotNull().WithMessage(localizationService.GetResource("Admin.MelveVo.Stickers.StickerRecord.Validator.SystemName"));

            RuleFor(model => model.BigPictureWidth).GreaterThanOrEqualTo(0).WithMessage(localizationService.GetResource("Admin.MelveVo.Stickers.StickerRecord.Validator.BigPictureWidth"));

            RuleFor(model => model.SmallPictureWidth).GreaterThanOrEqualTo(0).WithMessage(localizationService.GetResource("Admin.MelveVo.Stickers.StickerRecord.Validator.SmallPictureWidth"));

        }

    }

}
