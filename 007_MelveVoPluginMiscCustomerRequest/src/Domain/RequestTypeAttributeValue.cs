using Nop.Core;
using Nop.Core.Domain.Localization;

namespace MelveVo.Plugin.Misc.CustomerRequests.Domain
{
    /// <summary>
    /// Represents a RequestTypeAttributeValue
    /// </summary>
    public class RequestTypeAttributeValue : BaseEntity, ILocalizedEntity
    {
        /// <summary>
        /// Gets or sets the RequestTypeAttribute identifier
        /// </summary>
        public int RequestTypeAttributeId { get; set; }

        /// <summary>
        /// Gets or sets the name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the RGB color of the squares. It's used only with some RequestTypeAttribute control types. Otherwise, it's empty
        /// </summary>
        public string ColorSquaresRgb { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this value is pre-selected. Used only with some RequestTypeAttribute control types. Otherwise is ignored
        /// </summary>
        public bool IsPreSelected { get; set; }

        /// <summary>
        /// Gets or sets the display order of the value
        /// </summary>
        public int DisplayOrder { get; set; }
    }
}
