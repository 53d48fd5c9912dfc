using Nop.Core;

namespace MelveVo.Plugin.Misc.CustomerRequests.Domain
{
    /// <summary>
    /// Represents a request type - manufacturers mapping record
    /// </summary>
    public class RequestTypeManufacturer : BaseEntity
    {
        /// <summary>
        /// Gets or sets the request type identifier
        /// </summary>
        public int RequestTypeId { get; set; }

        /// <summary>
        /// Gets or sets the Manufacturer identifier
        /// </summary>
        public int ManufacturerId { get; set; }
    }
}
