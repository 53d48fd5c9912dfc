/*
 * Admin list row linking a request type to a manufacturer. It carries both ids plus the
 * manufacturer's name and published flag for display, and is the item type of
 * RequestTypeManufacturerListModel.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models;
/// <summary>
/// Represents a request type manufacturer model
/// </summary>
public record RequestTypeManufacturerModel : BaseNopEntityModel
{
    public int RequestTypeId { get; set; }
    public int ManufacturerId { get; set; }

    [NopResourceDisplayName("Admin.Catalog.Manufacturers.Fields.Name")]
    public string Manufacturer { get; set; }

    [NopResourceDisplayName("Admin.Catalog.Manufacturers.Fields.Published")]
    public bool Published { get; set; }
}
