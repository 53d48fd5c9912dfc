// Host stand-in: the host's core types, written from the parts' callers.
using System.Text.RegularExpressions;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Vendors;

namespace Nop.Core
{
    /// <summary>Base of every stored entity.</summary>
    public abstract class BaseEntity
    {
        public int Id { get; set; }
    }

    public interface IWebHelper
    {
        string GetStoreLocation(bool? useSsl = null);
        string GetStoreHost(bool useSsl);
        string GetThisPageUrl(bool includeQueryString, bool? useSsl = null, bool lowercaseUrl = false);
        bool IsCurrentConnectionSecured();
        string ModifyQueryString(string url, string queryStringModification, string anchor);
    }

    /// <summary>The customer, language and currency of the running request.</summary>
    public interface IWorkContext
    {
        Customer CurrentCustomer { get; }
        Vendor CurrentVendor { get; }
        Language WorkingLanguage { get; set; }
        Currency WorkingCurrency { get; }
        Task<Customer> GetCurrentCustomerAsync() => Task.FromResult(CurrentCustomer);
        Task<Vendor> GetCurrentVendorAsync() => Task.FromResult(CurrentVendor);
        Task<Language> GetWorkingLanguageAsync() => Task.FromResult(WorkingLanguage);
        Task<Currency> GetWorkingCurrencyAsync() => Task.FromResult(WorkingCurrency);
    }

    public interface IStoreContext
    {
        Store CurrentStore { get; }
        int ActiveStoreScopeConfiguration { get; }
        Task<Store> GetCurrentStoreAsync() => Task.FromResult(CurrentStore);
        Task<int> GetActiveStoreScopeConfigurationAsync() => Task.FromResult(ActiveStoreScopeConfiguration);
    }

    public static class NopVersion
    {
        public const string CurrentVersion = "4.20";
    }

    public static class MimeTypes
    {
        public const string TextHtml = "text/html";
        public const string ImageJpeg = "image/jpeg";
        public const string ImagePng = "image/png";
        public const string TextPlain = "text/plain";
        public const string TextXlsx = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
        public const string TextCsv = "text/csv";
    }

    /// <summary>
    /// ConvertEnum only puts a space before a capital that follows a lower-case letter or a digit,
    /// so "NTimesOnly" gives "NTimes Only". nopCommerce's ConvertEnum puts a space before every
    /// capital and trims the start, giving "N Times Only".
    /// </summary>
    public static class CommonHelper
    {
        /// <summary>Splits an enum value's name into words: "RewardPoints" gives "Reward Points".</summary>
        public static string ConvertEnum(string str) => Regex.Replace(str ?? "", "(?<=[a-z0-9])([A-Z])", " $1");

        public static bool IsValidEmail(string email) =>
            !string.IsNullOrWhiteSpace(email) && Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.IgnoreCase);
    }

    public class NopException : Exception
    {
        public NopException(string message) : base(message) { }
    }


    /// <summary>
    /// This interface has no TotalPages, HasPreviousPage or HasNextPage, unlike nopCommerce's
    /// IPagedList, so the page count must be worked out by callers, e.g. TotalCount 45 with
    /// PageSize 20 gives 3 pages.
    /// </summary>
    public interface IPagedList<T> : IList<T>
    {
        int PageIndex { get; }
        int PageSize { get; }
        int TotalCount { get; }
    }

    public class PagedList<T> : List<T>, IPagedList<T>
    {
        public PagedList(IQueryable<T> source, int pageIndex, int pageSize)
        {
            pageSize = Math.Max(pageSize, 1);
            TotalCount = source.Count();
            PageIndex = pageIndex;
            PageSize = pageSize;
            AddRange(source.Skip(pageIndex * pageSize).Take(pageSize).ToList());
        }

        public PagedList(IList<T> source, int pageIndex, int pageSize, int? totalCount = null)
        {
            pageSize = Math.Max(pageSize, 1);
            TotalCount = totalCount ?? source.Count;
            PageIndex = pageIndex;
            PageSize = pageSize;
            AddRange(totalCount != null ? source : source.Skip(pageIndex * pageSize).Take(pageSize));
        }

        /// <summary>A page of a query; with getOnlyTotalCount only the count is read.</summary>
        public PagedList(IQueryable<T> source, int pageIndex, int pageSize, bool getOnlyTotalCount = false)
        {
            pageSize = Math.Max(pageSize, 1);
            TotalCount = source.Count();
            PageIndex = pageIndex;
            PageSize = pageSize;
            if (!getOnlyTotalCount)
                AddRange(source.Skip(pageIndex * pageSize).Take(pageSize).ToList());
        }

        public int PageIndex { get; }
        public int PageSize { get; }
        public int TotalCount { get; }
    }
}
