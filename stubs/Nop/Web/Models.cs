// Host stand-in: the language-code filter, written from the parts' callers.

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>Checks the language segment of the URL; the stand-in has one language and no segment, so it checks nothing.</summary>
    public class CheckLanguageSeoCodeAttribute : Attribute, Microsoft.AspNetCore.Mvc.Filters.IFilterMetadata
    {
        public CheckLanguageSeoCodeAttribute(bool ignore = false) => IgnoreFilter = ignore;

        public bool IgnoreFilter { get; }
    }
}
