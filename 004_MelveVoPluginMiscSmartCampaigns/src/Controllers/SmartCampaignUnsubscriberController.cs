/*
 * Handles an unsubscribe request for the current store. Unsubscribe receives the e-mail in hex
 * form, decodes it and checks it. It then records the address as a smart campaign unsubscriber if
 * it is not recorded yet, and deletes the address's newsletter subscriptions in that store. It
 * renders a localized result text in the plugin's subscription activation view. Debug logging
 * through AllaVex happens only when the plugin settings turn showDebugInfo on.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using MelveVo.Plugin.Misc.SmartCampaigns.Extensions;
using MelveVo.Plugin.Misc.SmartCampaigns.Helpers;
using MelveVo.Plugin.Misc.SmartCampaigns.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Stores;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework.Controllers;
using Nop.Web.Models.Newsletter;
using MelveVo.Plugin.Misc.SmartCampaigns.Logger;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Controllers;

public class SmartCampaignUnsubscriberController : BaseController
{
    #region Fields

    private readonly INewsLetterSubscriptionService _newsLetterSubscriptionService;
    private readonly ISmartCampaignUnsubscriberService _smartCampaignUnsubscriberService;
    private readonly ILocalizationService _locService;
    private readonly IStoreContext _storeContext;
    private readonly SmartCampaignSettings _smartCampaignssettings;
    /// <summary>
    /// Read once from settings in the constructor, so a settings change takes effect only for
    /// controller instances built after it.
    /// </summary>
    private readonly bool _debug;
    private readonly AllaVex? _allaVex;

    #endregion

    #region Constructors

    public SmartCampaignUnsubscriberController(INewsLetterSubscriptionService newsLetterSubscriptionService,
        ISmartCampaignUnsubscriberService smartCampaignUnsubscriberService,
        ILocalizationService localizationService,
        IStoreContext storeContext,
        SmartCampaignSettings smartCampaignssettings,
        AllaVex allaVex)
    {
        _newsLetterSubscriptionService = newsLetterSubscriptionService;
        _smartCampaignUnsubscriberService = smartCampaignUnsubscriberService;
        _locService = localizationService;
        _storeContext = storeContext;
        _smartCampaignssettings = smartCampaignssettings;

        _debug = _smartCampaignssettings.showDebugInfo;
        _allaVex = allaVex;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Writes nothing unless debug output was on when this controller was built.
    /// </summary>
    private async Task Logging(string message)
    {
        if(_debug)await _allaVex.LogMessageAsync(message);
    }

    /// <summary>
    /// A blank or missing email redirects to the home page. Every other request renders the
    /// activation view, carrying either a wrong-email message or the success message.
    /// </summary>
    public async Task<IActionResult> Unsubscribe(string email)
    {
        if (string.IsNullOrWhiteSpace(email))
        {
            return RedirectToRoute("Homepage");
        }

        // The email route value is hex-encoded, so it is decoded before being checked or stored.
        email = HexadecimalEncoding.FromHexString(email);

        if(_debug)await Logging("SmartCampaignUnsubscriberController.Unsubscribe: " + email);

        var resultText = "";

        // Validation runs on the decoded text before trimming; an invalid address changes no data.
        if (!CommonHelper.IsValidEmail(email))
        {
            resultText = await _locService.GetResourceAsync("Newsletter.Email.Wrong");
        }
        else
        {
            // Lower-casing before the lookup and the insert keeps one unsubscriber record per
            // address and store, whatever casing the link used.
            email = email.Trim().ToLower();
            var store = await _storeContext.GetCurrentStoreAsync();

            SmartCampaignUnsubscriber? unsubscriber = await _smartCampaignUnsubscriberService.GetUnsubscriberByEmailandStoreIdAsync(email, store.Id);

            // An existing record is left as it is, so repeated clicks on the same link do not add
            // duplicates.
            if (unsubscriber == null)
            {
                unsubscriber = new SmartCampaignUnsubscriber
                {
                    StoreId = store.Id,
                    Email = email
                  
                };
                await _smartCampaignUnsubscriberService.InsertUnsubscriberAsync(unsubscriber);
            }

            // Every newsletter subscription for this address in the current store is deleted, not
            // just the first one found.
            var nsl = await _newsLetterSubscriptionService.GetNewsLetterSubscriptionsByEmailAsync(email, store.Id);
            foreach (var subscription in nsl)
            {
                await _newsLetterSubscriptionService.DeleteNewsLetterSubscriptionAsync(subscription);
            }

            resultText = await _locService.GetResourceAsync("Newsletter.UnsubscribeAllSmartCampaigns");
        }
     
        var model = new SubscriptionActivationModel
        {
            Result = resultText
        };

        // The helper's path is prefixed with ~/ so View treats it as an application-relative file
        // path rather than a view name.
        string viewPath = "~/" + await ResolveViewPathHelper.GetViewPathAsync("SubscriptionActivationSmartCampaigns");

        return View(viewPath, model);
    }

    #endregion
}
