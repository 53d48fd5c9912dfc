/*
 * Validates an email redirect model: the old and new addresses must each be non-empty and
 * well-formed, and the two must differ, with a localized message for each failure.
 */
using System;
using FluentValidation;
using MelveVo.Plugin.Misc.SmartCampaigns.Models;
using Nop.Data;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Validators;

public class EmailRedirectValidator : BaseNopValidator<EmailRedirectModel>
{
    public EmailRedirectValidator(ILocalizationService localizationService, INopDataProvider dataProvider)
    {
        RuleFor(m => m.OldEmail).NotEmpty().WithMessageAwait(localizationService.GetResourceAsync("Admin.Common.WrongEmail"));
        RuleFor(m => m.OldEmail).EmailAddress().WithMessageAwait(localizationService.GetResourceAsync("Common.WrongEmail"));
        RuleFor(m => m.NewEmail).NotEmpty().WithMessageAwait(localizationService.GetResourceAsync("Admin.Common.WrongEmail"));
        RuleFor(m => m.NewEmail).EmailAddress().WithMessageAwait(localizationService.GetResourceAsync("Common.WrongEmail"));
        RuleFor(m => m).Must(m => !string.Equals((m.OldEmail ?? string.Empty).Trim(), (m.NewEmail ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase)).WithMessageAwait(localizationService.GetResourceAsync("Plugins.MelveVo.CampaignBuilder.Redirects.ValidationEmailsCannotBeTheSame"));
    }        
}
