// Host stand-in: message tokens, the e-mail queue, e-mail accounts and newsletter subscriptions, written from the parts' callers.
using System.Net;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Events;

namespace Nop.Services.Messages
{
    public class Token
    {
        public Token(string key, object value, bool neverHtmlEncoded = false)
        {
            Key = key;
            Value = value;
            NeverHtmlEncoded = neverHtmlEncoded;
        }

        public string Key { get; }
        public object Value { get; }
        public bool NeverHtmlEncoded { get; }

        public override string ToString() => $"{Key}: {Value}";
    }

    /// <summary>Published after the host adds an entity's tokens, so that plugins add theirs.</summary>
    public class EntityTokensAddedEvent<T> where T : BaseEntity
    {
        public EntityTokensAddedEvent(T entity, IList<Token> tokens)
        {
            Entity = entity;
            Tokens = tokens;
        }

        public T Entity { get; }
        public IList<Token> Tokens { get; }
    }

    /// <summary>Published when the host lists the allowed tokens, so that plugins name theirs.</summary>
    public class AdditionalTokensAddedEvent
    {
        public IList<string> AdditionalTokens { get; } = new List<string>();

        public void AddTokens(params string[] additionalTokens)
        {
            foreach (var token in additionalTokens)
                AdditionalTokens.Add(token);
        }
    }

    public interface ITokenizer
    {
        string Replace(string template, IEnumerable<Token> tokens, bool htmlEncode);
    }

    /// <summary>Replaces each %Key% with its value.</summary>
    public class Tokenizer : ITokenizer
    {
        /// <summary>
        /// Matching ignores case in every call here, and no conditional blocks are evaluated;
        /// nopCommerce's Tokenizer takes the case rule from the message template settings and also
        /// resolves conditional statements in the template.
        /// </summary>
        public string Replace(string template, IEnumerable<Token> tokens, bool htmlEncode)
        {
            if (string.IsNullOrEmpty(template))
                return template;
            foreach (var token in tokens)
            {
                var value = token.Value?.ToString() ?? string.Empty;
                if (htmlEncode && !token.NeverHtmlEncoded)
                    value = WebUtility.HtmlEncode(value);
                template = template.Replace($"%{token.Key}%", value, StringComparison.InvariantCultureIgnoreCase);
            }
            return template;
        }
    }

    public interface IMessageTokenProvider
    {
        Task AddStoreTokensAsync(IList<Token> tokens, Store store, EmailAccount emailAccount);
        Task AddCustomerTokensAsync(IList<Token> tokens, Customer customer);
        Task AddOrderTokensAsync(IList<Token> tokens, Order order, int languageId, int vendorId = 0);
        void AddStoreTokens(IList<Token> tokens, Store store, EmailAccount emailAccount) => AddStoreTokensAsync(tokens, store, emailAccount).GetAwaiter().GetResult();
        void AddCustomerTokens(IList<Token> tokens, Customer customer) => AddCustomerTokensAsync(tokens, customer).GetAwaiter().GetResult();
    }

    public class MessageTokenProvider : IMessageTokenProvider
    {
        private readonly IEventPublisher _eventPublisher;

        public MessageTokenProvider(IEventPublisher eventPublisher) => _eventPublisher = eventPublisher;

        /// <summary>
        /// Only three store tokens are added here, and no EntityTokensAddedEvent is published for
        /// the store, unlike nopCommerce, which publishes one after adding the store tokens.
        /// </summary>
        public Task AddStoreTokensAsync(IList<Token> tokens, Store store, EmailAccount emailAccount)
        {
            tokens.Add(new Token("Store.Name", store.Name));
            tokens.Add(new Token("Store.URL", store.Url, true));
            tokens.Add(new Token("Store.Email", emailAccount?.Email));
            return Task.CompletedTask;
        }

        public async Task AddCustomerTokensAsync(IList<Token> tokens, Customer customer)
        {
            tokens.Add(new Token("Customer.Email", customer.Email));
            tokens.Add(new Token("Customer.Username", customer.Username));
            tokens.Add(new Token("Customer.FullName", $"{customer.FirstName} {customer.LastName}".Trim()));
            tokens.Add(new Token("Customer.FirstName", customer.FirstName));
            tokens.Add(new Token("Customer.LastName", customer.LastName));
            await _eventPublisher.PublishAsync(new EntityTokensAddedEvent<Customer>(customer, tokens));
        }

        /// <summary>
        /// Only four order tokens are added in this stub: the date is in UTC, and languageId and
        /// vendorId are unused. nopCommerce's provider adds many more order tokens, such as the
        /// products table.
        /// </summary>
        public async Task AddOrderTokensAsync(IList<Token> tokens, Order order, int languageId, int vendorId = 0)
        {
            tokens.Add(new Token("Order.OrderId", order.Id));
            tokens.Add(new Token("Order.OrderNumber", order.CustomOrderNumber));
            tokens.Add(new Token("Order.CreatedOn", order.CreatedOnUtc.ToString("D")));
            tokens.Add(new Token("Order.OrderTotal", order.OrderTotal.ToString("0.00")));
            await _eventPublisher.PublishAsync(new EntityTokensAddedEvent<Order>(order, tokens));
        }
    }

    public interface INewsLetterSubscriptionService
    {
        Task InsertNewsLetterSubscriptionAsync(NewsLetterSubscription subscription);
        Task DeleteNewsLetterSubscriptionAsync(NewsLetterSubscription subscription);
        Task<IList<NewsLetterSubscription>> GetNewsLetterSubscriptionsByEmailAsync(string email, int storeId = 0);
        Task<IPagedList<NewsLetterSubscription>> GetAllNewsLetterSubscriptionsAsync(string email = null, int storeId = 0, bool? isActive = null,
            int pageIndex = 0, int pageSize = int.MaxValue);
    }

    public class NewsLetterSubscriptionService : INewsLetterSubscriptionService
    {
        private readonly IRepository<NewsLetterSubscription> _subscriptionRepository;

        public NewsLetterSubscriptionService(IRepository<NewsLetterSubscription> subscriptionRepository) => _subscriptionRepository = subscriptionRepository;

        public Task InsertNewsLetterSubscriptionAsync(NewsLetterSubscription subscription) => _subscriptionRepository.InsertAsync(subscription);

        public Task DeleteNewsLetterSubscriptionAsync(NewsLetterSubscription subscription) => _subscriptionRepository.DeleteAsync(subscription);

        public Task<IList<NewsLetterSubscription>> GetNewsLetterSubscriptionsByEmailAsync(string email, int storeId = 0) =>
            Task.FromResult<IList<NewsLetterSubscription>>(_subscriptionRepository.Table
                .Where(s => s.Email == email && (storeId == 0 || s.StoreId == storeId)).ToList());

        public Task<IPagedList<NewsLetterSubscription>> GetAllNewsLetterSubscriptionsAsync(string email = null, int storeId = 0, bool? isActive = null,
            int pageIndex = 0, int pageSize = int.MaxValue) =>
            Task.FromResult<IPagedList<NewsLetterSubscription>>(new PagedList<NewsLetterSubscription>(_subscriptionRepository.Table
                .Where(s => (email == null || s.Email.Contains(email)) && (storeId == 0 || s.StoreId == storeId) &&
                            (isActive == null || s.Active == isActive)).OrderBy(s => s.Id).ToList(), pageIndex, pageSize));
    }
}
