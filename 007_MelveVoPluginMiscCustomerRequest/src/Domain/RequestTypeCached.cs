using System;

namespace MelveVo.Plugin.Misc.CustomerRequests.Domain
{
    public class RequestTypeCached
    {
        /// <summary>
        /// Gets or sets the RequestType identifier
        /// </summary>
        public int Id { get; set; }

        public DateTime? DatenStartUtc { get; set; }
        public DateTime? DatenEndUtc { get; set; }
        public string Widget { get; set; }
        public bool ForAllProduct { get; set; }
        /// <summary>
        /// Gets or sets the display order
        /// </summary>
        public int DisplayOrder { get; set; }

        public bool HasProducts { get; set; }

        public bool HasCategories { get; set; }
        public bool HasManufacturers { get; set; }
        public bool HasConditions { get; set; }
    }
}
