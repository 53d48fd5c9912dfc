// Host stand-in: the sync-era services of ACL, localized values, topics, messages, vendors, dates, caching and sitemaps, written from the parts' callers.
using System.Linq.Expressions;
using System.Reflection;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Topics;
using Nop.Core.Domain.Vendors;
using Nop.Core.Infrastructure;
using Nop.Services.Customers;

namespace Nop.Core.Caching
{
    /// <summary>The per-request cache: the values live in the request's items.</summary>
    public interface ICacheManager
    {
        T Get<T>(string key, Func<T> acquire, int? cacheTime = null);
        void RemoveByPrefix(string prefix);
    }

    public class PerRequestCacheManager : ICacheManager
    {
        private readonly Microsoft.AspNetCore.Http.IHttpContextAccessor _httpContextAccessor;

        public PerRequestCacheManager(Microsoft.AspNetCore.Http.IHttpContextAccessor httpContextAccessor) => _httpContextAccessor = httpContextAccessor;

        private IDictionary<object, object> Items => _httpContextAccessor.HttpContext?.Items;

        /// <summary>
        /// cacheTime is ignored and a null result is stored like any other, while nopCommerce's
        /// per-request manager leaves null results and a zero cache time uncached.
        /// </summary>
        public T Get<T>(string key, Func<T> acquire, int? cacheTime = null)
        {
            if (Items == null)
                return acquire();
            if (Items.TryGetValue(key, out var value))
                return (T)value;
            var result = acquire();
            Items[key] = result;
            return result;
        }

        public void RemoveByPrefix(string prefix)
        {
            foreach (var key in Items?.Keys.OfType<string>().Where(k => k.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase)).ToList() ?? new List<string>())
                Items.Remove(key);
        }
    }
}

namespace Nop.Services.Security
{
    /// <summary>A part's permissions, granted at install to the roles named in its defaults.</summary>
    public interface IPermissionProvider
    {
        IEnumerable<PermissionRecord> GetPermissions();
        HashSet<(string systemRoleName, PermissionRecord[] permissions)> GetDefaultPermissions();
    }
}

namespace Nop.Services.Customers
{
    public static class CustomerExtensions
    {
        public static bool IsInCustomerRole(this Customer customer, string roleSystemName) =>
            customer.CustomerRoles.Any(r => r.Active && r.SystemName == roleSystemName);

        public static bool IsGuest(this Customer customer) => customer.IsInCustomerRole(NopCustomerDefaults.GuestsRoleName);

        public static bool IsRegistered(this Customer customer) => customer.IsInCustomerRole(NopCustomerDefaults.RegisteredRoleName);
    }
}

namespace Nop.Services.Topics
{
    public interface ITopicService
    {
        Topic GetTopicBySystemName(string systemName, int storeId = 0, bool showHidden = false);
        void InsertTopic(Topic topic);
        void DeleteTopic(Topic topic);
    }

    public class TopicService : ITopicService
    {
        private readonly Nop.Core.Data.IRepository<Topic> _topicRepository;

        public TopicService(Nop.Core.Data.IRepository<Topic> topicRepository) => _topicRepository = topicRepository;

        /// <summary>
        /// storeId is ignored, so store mappings do not narrow the result as they do in
        /// nopCommerce.
        /// </summary>
        public Topic GetTopicBySystemName(string systemName, int storeId = 0, bool showHidden = false) =>
            _topicRepository.Table.FirstOrDefault(t => t.SystemName == systemName && (showHidden || t.Published));

        public void InsertTopic(Topic topic) => _topicRepository.Insert(topic);

        public void DeleteTopic(Topic topic) => _topicRepository.Delete(topic);
    }

    public interface ITopicTemplateService
    {
        IList<TopicTemplate> GetAllTopicTemplates();
    }

    public class TopicTemplateService : ITopicTemplateService
    {
        private readonly Nop.Core.Data.IRepository<TopicTemplate> _topicTemplateRepository;

        public TopicTemplateService(Nop.Core.Data.IRepository<TopicTemplate> topicTemplateRepository) => _topicTemplateRepository = topicTemplateRepository;

        public IList<TopicTemplate> GetAllTopicTemplates() => _topicTemplateRepository.Table.OrderBy(t => t.DisplayOrder).ToList();
    }
}

namespace Nop.Services.Messages
{
    /// <summary>Raised when a message's tokens are ready; consumers may add their own.</summary>
    public class MessageTokensAddedEvent<TToken>
    {
        public MessageTokensAddedEvent(MessageTemplate message, IList<TToken> tokens)
        {
            Message = message;
            Tokens = tokens;
        }

        public MessageTemplate Message { get; }
        public IList<TToken> Tokens { get; }
    }

    /// <summary>The host's message sender; parts extend it.</summary>
    public interface IWorkflowMessageService { }

    /// <summary>
    /// Has no members in this stub; nopCommerce's service builds and queues the shop's notification
    /// emails.
    /// </summary>
    public class WorkflowMessageService : IWorkflowMessageService { }

    public interface IMessageTemplateService
    {
        IList<MessageTemplate> GetMessageTemplatesByName(string messageTemplateName, int? storeId = null);
        void InsertMessageTemplate(MessageTemplate messageTemplate);
        void DeleteMessageTemplate(MessageTemplate messageTemplate);
    }

    public class MessageTemplateService : IMessageTemplateService
    {
        private readonly Nop.Core.Data.IRepository<MessageTemplate> _messageTemplateRepository;

        public MessageTemplateService(Nop.Core.Data.IRepository<MessageTemplate> messageTemplateRepository) => _messageTemplateRepository = messageTemplateRepository;

        /// <summary>
        /// storeId is ignored here; nopCommerce keeps only the templates mapped to the given store.
        /// </summary>
        public IList<MessageTemplate> GetMessageTemplatesByName(string messageTemplateName, int? storeId = null) =>
            _messageTemplateRepository.Table.Where(t => t.Name == messageTemplateName).ToList();

        public void InsertMessageTemplate(MessageTemplate messageTemplate) => _messageTemplateRepository.Insert(messageTemplate);

        public void DeleteMessageTemplate(MessageTemplate messageTemplate) => _messageTemplateRepository.Delete(messageTemplate);
    }

}

namespace Nop.Services.Seo
{
    /// <summary>Writes the shop's sitemap.xml.</summary>
    public interface ISitemapGenerator
    {
        string Generate(int? id);
    }

    /// <summary>The home page and each catalog page (product, category, manufacturer) by its active slug.</summary>
    public class SitemapGenerator : ISitemapGenerator
    {
        private static readonly string[] _catalogEntities = { "Product", "Category", "Manufacturer" };

        protected readonly IWebHelper WebHelper;
        private readonly Nop.Core.Data.IRepository<Nop.Core.Domain.Seo.UrlRecord> _urlRecordRepository;

        public SitemapGenerator(IWebHelper webHelper, Nop.Core.Data.IRepository<Nop.Core.Domain.Seo.UrlRecord> urlRecordRepository)
        {
            WebHelper = webHelper;
            _urlRecordRepository = urlRecordRepository;
        }

        protected virtual IList<string> GetUrls() =>
            new[] { WebHelper.GetStoreLocation() }.Concat(_urlRecordRepository.Table
                .Where(u => u.IsActive && u.LanguageId == 0 && _catalogEntities.Contains(u.EntityName))
                .OrderBy(u => u.Id).Select(u => u.Slug).ToList().Select(slug => WebHelper.GetStoreLocation() + slug)).ToList();

        /// <summary>
        /// id is ignored and a single urlset is always written; nopCommerce splits a large sitemap
        /// into parts and uses id to choose one.
        /// </summary>
        public virtual string Generate(int? id)
        {
            System.Xml.Linq.XNamespace ns = "http://www.sitemaps.org/schemas/sitemap/0.9";
            return new System.Xml.Linq.XDocument(new System.Xml.Linq.XElement(ns + "urlset",
                GetUrls().Select(url => new System.Xml.Linq.XElement(ns + "url", new System.Xml.Linq.XElement(ns + "loc", url))))).ToString();
        }
    }
}
