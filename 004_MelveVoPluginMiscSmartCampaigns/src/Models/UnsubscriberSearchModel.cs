/*
 * Holds the filters for searching unsubscribers by store and email, the store options and a flag
 * to hide them, plus an embedded UnsubscriberModel for adding an entry.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Models;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Models;

/// <summary>
/// Represents a Unsubscriber search model
/// </summary>
public record UnsubscriberSearchModel : BaseSearchModel
{
    #region Ctor

    public UnsubscriberSearchModel()
    {
        AvailableStores = new List<SelectListItem>();
        // Both the options list and the nested add model are created here, so neither is null on a
        // new search model.
        AddUnsubscriber = new UnsubscriberModel();
    }

    #endregion

    #region Properties

    [NopResourceDisplayName("Admin.Promotions.NewsLetterSubscriptions.List.SearchStore")]
    public int SearchStoreId { get; set; }

    public IList<SelectListItem> AvailableStores { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Unsubscriber.List.SearchEmail")]
    public string SearchEmail { get; set; }

    public bool HideStoresList { get; set; }

    public UnsubscriberModel AddUnsubscriber { get; set; }

    #endregion

}
