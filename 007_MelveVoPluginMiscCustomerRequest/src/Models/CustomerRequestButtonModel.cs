/*
 * Holds the display settings of one customer request button tied to a product: caption, order, CSS
 * class and popup flag.
 */
namespace MelveVo.Plugin.Misc.CustomerRequests.Models;

public class CustomerRequestButtonModel
{
    public int Id { get; set; }
    
    public string ButtonCaption { get; set; }
    
    public int DisplayOrder { get; set; }
    
    public string CssClass { get; set; }
    
    public bool IsPopupWindow { get; set; }

    public int ProductId { get; set; }
}
