/*
 * Validates the admin article group model: Name must not be null, and the message comes from a
 * localized resource.
 */
using FluentValidation;
using MelveVo.Plugin.Misc.Articles.Models.Admin;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

// ReSharper disable once CheckNamespace

namespace MelveVo.Plugin.Misc.Articles.Validators.Admin
{
    public class ArticleGroupValidator: BaseNopValidator<ArticleGroupModel>
    {
        public ArticleGroupValidator(ILocalizationService localizationService)
        {
            RuleFor(x => x.Name).NotNull().WithMessage(localizationService.GetResource("Plugins.MelveVo.ArticleGroup.Validate.Name"));
        }
    }
}
