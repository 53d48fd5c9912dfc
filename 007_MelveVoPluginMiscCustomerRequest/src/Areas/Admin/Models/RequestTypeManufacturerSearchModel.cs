using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models
{
    /// <summary>
    /// Represents a request type manufacturer search model
    /// </summary>
    public record RequestTypeManufacturerSearchModel : BaseSearchModel
    {
        #region Properties

        public int RequestTypeId { get; set; }

        #endregion
    }
}
