/*
 * Describes one product linked to a request type as a row in the admin product list. It pairs both
 * ids with the product's name and published flag for display.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models;

/// <summary>
/// Represents a request type product model
/// </summary>
public record RequestTypeProductModel : BaseNopEntityModel
{
    #region Properties

    public int RequestTypeId { get; set; }

    public int ProductId { get; set; }

    [NopResourceDisplayName("Admin.Catalog.Products.Fields.Name")]
    public string ProductName { get; set; }

    [NopResourceDisplayName("Admin.Catalog.Products.Fields.Published")]
    public bool Published { get; set; }

    #endregion
}
