/*
 * Carries the admin filter inputs for a customer request list: an optional date range, a customer
 * email, the chosen request statuses, a store and a number to go to directly, along with the
 * option lists for the status and store dropdowns. It derives from BaseSearchModel, so paging
 * fields travel with these filters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models
{
    /// <summary>
    /// Represents a customer request search model
    /// </summary>
    public record CustomerRequestSearchModel : BaseSearchModel
    {
        #region Ctor

        /// <summary>
        /// Both option lists start empty rather than null, so code that fills the dropdowns can add
        /// items straight away.
        /// </summary>
        public CustomerRequestSearchModel()
        {
            AvailableRequestStatuses = new List<SelectListItem>();
            AvailableStores = new List<SelectListItem>();
        }

        #endregion

        #region Properties
        [NopResourceDisplayName("Admin.Orders.List.StartDate")]
        [UIHint("DateNullable")]
        public DateTime? SearchStartDate { get; set; }

        [NopResourceDisplayName("Admin.Orders.List.EndDate")]
        [UIHint("DateNullable")]
        public DateTime? SearchEndDate { get; set; }
        
        [NopResourceDisplayName("Admin.Orders.List.BillingEmail")]
        public string SearchCustomerEmail { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.CustomerRequest.List.RequestStatus")]
        public int[] SearchRequestStatusIds { get; set; }

        [NopResourceDisplayName("Admin.Orders.List.Store")]
        public int SearchStoreId { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.CustomerRequest.List.GoDirectlyToNumber")]
        public int GoDirectlyToNumber { get; set; }

        public bool HideStoresList { get; set; }

        public IList<SelectListItem> AvailableRequestStatuses { get; set; }
        public IList<SelectListItem> AvailableStores { get; set; }
        #endregion
    }
}
