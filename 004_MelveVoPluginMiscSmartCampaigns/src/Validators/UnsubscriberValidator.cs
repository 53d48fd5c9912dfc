/*
 * Validates an unsubscriber model by requiring its email to be non-empty and a well-formed
 * address, with localized messages.
 */
using FluentValidation;
using MelveVo.Plugin.Misc.SmartCampaigns.Models;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;
using Nop.Data;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Validators;

public class UnsubscriberValidator : BaseNopValidator<UnsubscriberModel>
{
    public UnsubscriberValidator(ILocalizationService localizationService, INopDataProvider dataProvider)
    {
        // The two checks are separate rules, so each can report its own message.
        RuleFor(m => m.Email).NotEmpty().WithMessageAwait(localizationService.GetResourceAsync("Admin.Newsletter.Fields.Email.Required"));
        RuleFor(m => m.Email).EmailAddress().WithMessageAwait(localizationService.GetResourceAsync("Admin.Common.WrongEmail"));
    }        
}
