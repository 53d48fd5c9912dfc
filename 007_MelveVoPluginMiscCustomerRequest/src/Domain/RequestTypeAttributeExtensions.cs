/*
 * Sorts request-type attributes by control type: which ones take a predefined list of values, and
 * which ones may drive another attribute's condition. Both checks return false for null and
 * otherwise act as deny lists, so any control type not named in them counts as yes.
 */
using Nop.Core.Domain.Catalog;

namespace MelveVo.Plugin.Misc.CustomerRequests.Domain
{
    /// <summary>
    /// Extensions for RequestTypeAttribute
    /// </summary>
    public static class RequestTypeAttributeExtensions
    {
        /// <summary>
        /// Gets a value indicating whether this attribute should have values
        /// </summary>
        public static bool ShouldHaveValues(this RequestTypeAttribute requestTypeAttribute)
        {
            // Null yields false instead of throwing, so callers need not check first.
            if (requestTypeAttribute == null)
                return false;

            // Text, multiline text, date and file controls take free entry from the customer, so
            // they have no value rows.
            if (requestTypeAttribute.AttributeControlType == AttributeControlType.TextBox ||
                requestTypeAttribute.AttributeControlType == AttributeControlType.MultilineTextbox ||
                requestTypeAttribute.AttributeControlType == AttributeControlType.Datepicker ||
                requestTypeAttribute.AttributeControlType == AttributeControlType.FileUpload)
                return false;

            return true;
        }

        /// <summary>
        /// Gets a value indicating whether this attribute can be used as a condition
        /// </summary>
        public static bool CanBeUsedAsCondition(this RequestTypeAttribute requestTypeAttribute)
        {
            // Null is treated as not usable rather than as an error.
            if (requestTypeAttribute == null)
                return false;

            // This list differs from ShouldHaveValues only by ReadonlyCheckboxes, which has values
            // but still returns false here.
            if (requestTypeAttribute.AttributeControlType == AttributeControlType.ReadonlyCheckboxes ||
                requestTypeAttribute.AttributeControlType == AttributeControlType.TextBox ||
                requestTypeAttribute.AttributeControlType == AttributeControlType.MultilineTextbox ||
                requestTypeAttribute.AttributeControlType == AttributeControlType.Datepicker ||
                requestTypeAttribute.AttributeControlType == AttributeControlType.FileUpload)
                return false;

            // Example: a DropdownList attribute passes both checks, while a ReadonlyCheckboxes
            // attribute passes ShouldHaveValues but fails this one.
            return true;
        }
    }
}
