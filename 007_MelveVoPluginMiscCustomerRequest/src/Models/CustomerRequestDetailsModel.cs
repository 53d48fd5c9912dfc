using System;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.CustomerRequests.Models;

/// <summary>
/// Represents a customer request details model
/// </summary>
public partial record CustomerRequestDetailsModel : BaseNopEntityModel
{
    #region Properties

    /// <summary>
    /// Gets or sets the customer info
    /// </summary>
    public string CustomerInfo { get; set; }

    /// <summary>
    /// Gets or sets the customer email
    /// </summary>
    public string CustomerEmail { get; set; }

    /// <summary>
    /// Gets or sets the customer full name
    /// </summary>
    public string CustomerFullName { get; set; }

    /// <summary>
    /// Gets or sets the customer phone
    /// </summary>
    public string CustomerPhone { get; set; }

    /// <summary>
    /// Gets or sets the customer name
    /// </summary>
    public string CustomerName { get; set; }

    /// <summary>
    /// Gets or sets the request status
    /// </summary>
    public string RequestStatus { get; set; }

    /// <summary>
    /// Gets or sets the request type
    /// </summary>
    public string RequestType { get; set; }

    /// <summary>
    /// Gets or sets the customer request message
    /// </summary>
    public string CustomerMessage { get; set; }

    /// <summary>
    /// Gets or sets the response message
    /// </summary>
    public string ResponseMessage { get; set; }

    /// <summary>
    /// Gets or sets the date of creation
    /// </summary>
    public DateTime CreatedOn { get; set; }

    #endregion
}
