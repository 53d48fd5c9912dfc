using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Localization;

namespace MelveVo.Plugin.Misc.CustomerRequests.Domain
{
    /// <summary>
    /// Represents a RequestTypeAttribute
    /// </summary>
    public class RequestTypeAttribute : BaseEntity, ILocalizedEntity
    {
        /// <summary>
        /// Gets or sets the RequestType identifier
        /// </summary>
        public int RequestTypeId { get; set; }

        /// <summary>
        /// Gets or sets the name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this RequestTypeAttribute is required
        /// </summary>
        public bool IsRequired { get; set; }

        /// <summary>
        /// Gets or sets the RequestTypeAttribute control type identifier
        /// </summary>
        public int AttributeControlTypeId { get; set; }

        /// <summary>
        /// Gets or sets the display order
        /// </summary>
        public int DisplayOrder { get; set; }

        /// <summary>
        /// Gets or sets the minimal length. It's used only with some RequestTypeAttribute control types (e.g. textboxes, multiline textboxes)
        /// </summary>
        public int? ValidationMinLength { get; set; }

        /// <summary>
        /// Gets or sets the maximum length. It's used only with some RequestTypeAttribute control types (e.g. textboxes, multiline textboxes)
        /// </summary>
        public int? ValidationMaxLength { get; set; }

        /// <summary>
        /// Gets or sets the allowed file extensions for customer uploaded files
        /// </summary>
        public string ValidationFileAllowedExtensions { get; set; }

        /// <summary>
        /// Gets or sets the maximum file size
        /// </summary>
        public int? ValidationFileMaximumSize { get; set; }

        /// <summary>
        /// Gets or sets the default value. It's used only with some RequestTypeAttribute control types (e.g. textboxes, multiline textboxes).
        /// </summary>
        public string DefaultValue { get; set; }

        /// <summary>
        /// Gets or sets the condition
        /// </summary>
        public string ConditionAttributeXml { get; set; }

        /// <summary>
        /// Gets or sets the RequestTypeAttribute control type
        /// </summary>
        public AttributeControlType AttributeControlType
        {
            get => (AttributeControlType)AttributeControlTypeId;
            set => AttributeControlTypeId = (int)value;
        }
    }
}
