/*
 * Search filters for the email redirect admin list: a store filter with its dropdown options and a
 * flag to hide it, plus an embedded model for adding a new redirect.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Models
{
    public record EmailRedirectSearchModel : BaseSearchModel
    {
        /// <summary>
        /// Starts with an empty store list and a blank add model, so neither is null after
        /// construction.
        /// </summary>
        public EmailRedirectSearchModel()
        {
            AvailableStores = new List<SelectListItem>();
            AddEmailRedirect= new EmailRedirectModel();
        }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.EmailRedirect.Fields.SearchStore")]
        public int SearchStoreId { get; set; }

        public IList<SelectListItem> AvailableStores { get; set; }

        public bool HideStoresList { get; set; }
        public EmailRedirectModel AddEmailRedirect { get; set; }
    }
}
