/*
 * Validates the widget record form with FluentValidation, rejecting it when WidgetFile or Widget
 * is null or empty.
 */
using FluentValidation;
using MelveVo.Plugin.Misc.SocialWidget.Models.Admin;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace MelveVo.Plugin.Misc.SocialWidget.Validators.Admin
{
    public class SocialWidgetValidator : BaseNopValidator<SocialWidgetRecModel>
    {
        public SocialWidgetValidator(ILocalizationService localizationService)
        {
            // NotEmpty also fails on whitespace-only strings; both messages are fetched once, in
            // the constructor, rather than on each validation.
            RuleFor(x => x.WidgetFile).NotEmpty().WithMessage(localizationService.GetResource("Admin.MelveVo.Plugin.Misc.SocialWidget.Fields.WidgetFile.Required"));
            RuleFor(x => x.Widget).NotEmpty().WithMessage(localizationService.GetResource("Admin.MelveVo.Plugin.Misc.SocialWidget.Fields.Widget.Required"));
        }
    }
}
