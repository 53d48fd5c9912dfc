/*
 * Carries one customer request to the admin views as a flat record, with store and customer
 * details beside the request's status, type, messages, comment and creation time. Most properties
 * carry NopResourceDisplayName, so their labels come from localized resource keys, several of them
 * reused from the stock order screens.
 */
using Nop.Core.Domain.Orders;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models;

public record CustomerRequestDetailsModel : BaseNopEntityModel
{
    #region Properties

    #region Order
    /// <summary>
    /// Id is overridden only to attach the plugin's own label to the base entity identifier.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.CustomerRequest.Fields.ID")]
    public override int Id { get; set; }

    [NopResourceDisplayName("Admin.Orders.Fields.Store")]
    public string StoreName { get; set; }

    /// <summary>
    /// CustomerId, CustomerInfo and CustomerName all share one resource key, so each renders with
    /// the same label.
    /// </summary>
    [NopResourceDisplayName("Admin.Orders.Fields.Customer")]
    public int CustomerId { get; set; }

    [NopResourceDisplayName("Admin.Orders.Fields.Customer")]
    public string CustomerInfo { get; set; }

    [NopResourceDisplayName("Admin.Orders.Fields.CustomerEmail")]
    public string CustomerEmail { get; set; }

    /// <summary>
    /// With no display attribute, this property gets no localized label from a resource key.
    /// </summary>
    public string CustomerFullName { get; set; }

    [NopResourceDisplayName("Admin.Orders.Fields.CustomerIP")]
    public string CustomerIp { get; set; }

    [NopResourceDisplayName("Admin.Address.Fields.PhoneNumber")]
    public string CustomerPhone { get; set; }

    [NopResourceDisplayName("Admin.Orders.Fields.Customer")]
    public string CustomerName { get; set; }
    #endregion

    #region CustomerRequest
    /// <summary>
    /// Status and type each come as a text and integer pair under one key, so both forms show the
    /// same label.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.CustomerRequest.Fields.RequestStatus")]
    public string RequestStatus { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.CustomerRequest.Fields.RequestStatus")]
    public int RequestStatusId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.CustomerRequest.Fields.RequestType")]
    public string RequestType { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.CustomerRequest.Fields.RequestType")]
    public int RequestTypeId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.CustomerRequest.Fields.CustomerMessage")]
    public string CustomerMessage { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.CustomerRequest.Fields.ResponseMessage")]
    public string ResponseMessage { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.CustomerRequest.Fields.AdminComment")]
    public string AdminComment { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.CustomerRequest.Fields.CreatedOn")]
    public DateTime CreatedOn { get; set; }

    /// <summary>
    /// This is a plain flag with no label attribute.
    /// </summary>
    public bool CanCancelRequest { get; set; }
    #endregion

    #endregion
}
