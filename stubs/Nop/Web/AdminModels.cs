// Host stand-in: the admin models the parts fill, written from the parts' callers.
namespace Nop.Web.Areas.Admin.Models.Common
{
    public enum SystemWarningLevel
    {
        CopyrightRemovalKey,
        Warning
    }

    public partial record SystemWarningModel : Nop.Web.Framework.Models.BaseNopModel
    {
        public SystemWarningLevel Level { get; set; }
        public string Text { get; set; }
        public bool DontEncode { get; set; }
    }

    /// <summary>Published by the system-warnings page; consumers add their warnings.</summary>
    public class SystemWarningCreatedEvent
    {
        public IList<SystemWarningModel> SystemWarnings { get; } = new List<SystemWarningModel>();
    }
}

namespace Nop.Web.Models.Checkout
{
    public partial record CheckoutCompletedModel : Nop.Web.Framework.Models.BaseNopModel
    {
        public int OrderId { get; set; }
        public string CustomOrderNumber { get; set; }
    }
}
