/*
 * Validates a smart campaign model: name, subject and body must be non-null, each with a localized
 * message, and abandoned-cart or wishlist-reminder campaigns get an extra send-interval check.
 */
using FluentValidation;
using FluentValidation.Results;
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Validators
{
    public class SmartCampaignValidator : Nop.Web.Framework.Validators.BaseNopValidator<Models.SmartCampaignModel>
    {
        public SmartCampaignValidator(ILocalizationService localizationService)
        {
            RuleFor(m => m.Name).NotNull().WithMessageAwait(localizationService.GetResourceAsync("Plugins.MelveVo.CampaignBuilder.EmailMissingName"));
            RuleFor(m => m.Subject).NotNull().WithMessageAwait(localizationService.GetResourceAsync("Plugins.MelveVo.CampaignBuilder.EmailMissingSubject"));
            RuleFor(m => m.Body).NotNull().WithMessageAwait(localizationService.GetResourceAsync("Plugins.MelveVo.CampaignBuilder.EmailMissingBody"));

            // The rule takes the whole model so it can combine the campaign type with both
            // interval fields.
            RuleFor(m => m).Custom((x, context) =>
            {
                if (x.SmartCampaignTypeId == (int)SmartCampaignType.AbandonedCarts || x.SmartCampaignTypeId == (int)SmartCampaignType.WishlistReminder)
                {
                    // The limit applies only when the interval type id is 0: an interval of 15
                    // fails and 16 passes, and the failure is keyed to SendViaInterval with a
                    // fixed, unlocalized message.
                    if (x.SendViaIntervalTypeId == 0 && x.SendViaInterval <= 15)
                    {
                        context.AddFailure(new ValidationFailure("SendViaInterval", $"'Send Via Interval' must be greater than '15'."));
                    }
                }
            });
        }
    }
}
