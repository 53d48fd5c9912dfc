using System;
using System.Collections.Generic;
using Nop.Web.Framework.Models;
using Nop.Web.Models.Customer;
using static MelveVo.Plugin.Misc.CustomerRequests.Models.CustomerRequestListModel;

namespace MelveVo.Plugin.Misc.CustomerRequests.Models;

/// <summary>
/// Represents a customer request list model
/// </summary>
public partial record CustomerRequestListModel : BaseNopModel
{
    #region Ctor

    public CustomerRequestListModel()
    {
        CustomerRequests = new List<CustomerRequestInfoModel>();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the list of customer request info model
    /// </summary>
    public IList<CustomerRequestInfoModel> CustomerRequests { get; set; }

    /// <summary>
    /// Gets or sets the customer navigation model
    /// </summary>
    public CustomerNavigationModel NavigationModel { get; set; }

    #endregion

    #region Nested model

    /// <summary>
    /// Represents a customer request info model
    /// </summary>
    public partial record CustomerRequestInfoModel : BaseNopEntityModel
    {
        #region Properties

        /// <summary>
        /// Gets or sets the customer request status
        /// </summary>
        public string CustomerRequestStatus { get; set; }

        /// <summary>
        /// Gets or sets the customer request type
        /// </summary>
        public string CustomerRequestType { get; set; }

        /// <summary>
        /// Gets or sets the date of creation
        /// </summary>
        public DateTime CreatedOn { get; set; }

        #endregion
    }

    #endregion
}
