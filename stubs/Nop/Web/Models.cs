// Host stand-in: the paging of public product lists and the language-code filter, written from the parts' callers.
using Nop.Core;
using Nop.Web.Framework.Models;

namespace Nop.Web.Framework.UI.Paging
{
    /// <summary>A page of a list: its number (from 1), size and totals.</summary>
    public abstract partial record BasePageableModel : BaseNopModel
    {
        public int PageIndex { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public int TotalItems { get; set; }
        public int TotalPages { get; set; }
        public int FirstItem { get; set; }
        public int LastItem { get; set; }
        public bool HasPreviousPage { get; set; }
        public bool HasNextPage { get; set; }

        public void LoadPagedList<T>(IPagedList<T> pagedList)
        {
            PageIndex = pagedList.PageIndex;
            PageNumber = pagedList.PageIndex + 1;
            PageSize = pagedList.PageSize;
            TotalItems = pagedList.TotalCount;
            TotalPages = (pagedList.TotalCount + pagedList.PageSize - 1) / Math.Max(pagedList.PageSize, 1);
            FirstItem = pagedList.PageIndex * pagedList.PageSize + 1;
            LastItem = Math.Min(pagedList.TotalCount, (pagedList.PageIndex + 1) * pagedList.PageSize);
            HasPreviousPage = PageIndex > 0;
            HasNextPage = PageNumber < TotalPages;
        }
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>Checks the language segment of the URL; the stand-in has one language and no segment, so it checks nothing.</summary>
    public class CheckLanguageSeoCodeAttribute : Attribute, Microsoft.AspNetCore.Mvc.Filters.IFilterMetadata
    {
        public CheckLanguageSeoCodeAttribute(bool ignore = false) => IgnoreFilter = ignore;

        public bool IgnoreFilter { get; }
    }
}
