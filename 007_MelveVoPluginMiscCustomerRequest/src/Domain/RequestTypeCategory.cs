using Nop.Core;

namespace MelveVo.Plugin.Misc.CustomerRequests.Domain
{
    /// <summary>
    /// Represents a Request Type - Category mapping record
    /// </summary>
    public class RequestTypeCategory : BaseEntity
    {
        /// <summary>
        /// Gets or sets the RequestType identifier
        /// </summary>
        public int RequestTypeId { get; set; }

        /// <summary>
        /// Gets or sets the category identifier
        /// </summary>
        public int CategoryId { get; set; }
    }
}
