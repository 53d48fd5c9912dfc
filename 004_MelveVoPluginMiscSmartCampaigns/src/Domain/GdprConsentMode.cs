namespace MelveVo.Plugin.Misc.SmartCampaigns.Domain;

public enum GdprConsentMode
{
    AgreedOnly = 0,
    // Send e-mails to all customers except customers who disagreed with consent option on My Account page.
    AgreedOrNotAsked = 10,
}
