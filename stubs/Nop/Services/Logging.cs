// Host stand-in: the activity log, the system log, news, blog and the static cache, written from the parts' callers.
using System.Collections.Concurrent;
using Nop.Core;
using Nop.Core.Domain.Blogs;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.News;
using Nop.Core.Events;

namespace Nop.Services.Logging
{
    public interface ICustomerActivityService
    {
        ActivityLog InsertActivity(string systemKeyword, string comment, BaseEntity entity = null);
        Task<ActivityLog> InsertActivityAsync(string systemKeyword, string comment, BaseEntity entity = null) =>
            Task.FromResult(InsertActivity(systemKeyword, comment, entity));
    }

    public class CustomerActivityService : ICustomerActivityService
    {
        private readonly Nop.Core.Data.IRepository<ActivityLog> _activityLogRepository;
        private readonly IWorkContext _workContext;

        public CustomerActivityService(Nop.Core.Data.IRepository<ActivityLog> activityLogRepository, IWorkContext workContext)
        {
            _activityLogRepository = activityLogRepository;
            _workContext = workContext;
        }

        /// <summary>
        /// The activity is stored for any keyword here; nopCommerce's CustomerActivityService first
        /// looks up the activity type by its system keyword and returns null without storing
        /// anything when that type is missing or disabled, and it also records the IP address.
        /// </summary>
        public ActivityLog InsertActivity(string systemKeyword, string comment, BaseEntity entity = null)
        {
            var activity = new ActivityLog
            {
                SystemKeyword = systemKeyword,
                Comment = comment,
                EntityId = entity?.Id,
                EntityName = entity?.GetType().Name,
                CustomerId = _workContext.CurrentCustomer.Id,
                CreatedOnUtc = DateTime.UtcNow
            };
            _activityLogRepository.Insert(activity);
            return activity;
        }
    }

    public interface ILogger
    {
        void Error(string message, Exception exception = null, Customer customer = null);
        Task ErrorAsync(string message, Exception exception = null, Customer customer = null)
        {
            Error(message, exception, customer);
            return Task.CompletedTask;
        }
    }

    public class DefaultLogger : ILogger
    {
        private readonly Nop.Core.Data.IRepository<Log> _logRepository;

        public DefaultLogger(Nop.Core.Data.IRepository<Log> logRepository) => _logRepository = logRepository;

        /// <summary>
        /// The customer argument is ignored and no log level is set in this stub; nopCommerce's
        /// logger records the entry at the Error level together with the customer, the IP address
        /// and the page URL.
        /// </summary>
        public void Error(string message, Exception exception = null, Customer customer = null) =>
            _logRepository.Insert(new Log { ShortMessage = message, FullMessage = exception?.ToString(), CreatedOnUtc = DateTime.UtcNow });
    }
}

namespace Nop.Services.News
{
    public interface INewsService
    {
        NewsItem GetNewsById(int newsId);
    }

    public class NewsService : INewsService
    {
        private readonly Nop.Core.Data.IRepository<NewsItem> _newsRepository;

        public NewsService(Nop.Core.Data.IRepository<NewsItem> newsRepository) => _newsRepository = newsRepository;

        public NewsItem GetNewsById(int newsId) => _newsRepository.GetById(newsId);
    }
}

namespace Nop.Services.Blogs
{
    public interface IBlogService
    {
        BlogPost GetBlogPostById(int blogPostId);
    }

    public class BlogService : IBlogService
    {
        private readonly Nop.Core.Data.IRepository<BlogPost> _blogPostRepository;

        public BlogService(Nop.Core.Data.IRepository<BlogPost> blogPostRepository) => _blogPostRepository = blogPostRepository;

        public BlogPost GetBlogPostById(int blogPostId) => _blogPostRepository.GetById(blogPostId);
    }
}

namespace Nop.Services.Events
{
    public static class EventPublisherExtensions
    {
        public static void EntityInserted<T>(this IEventPublisher eventPublisher, T entity) where T : BaseEntity =>
            eventPublisher.Publish(new EntityInsertedEvent<T>(entity));

        public static void EntityUpdated<T>(this IEventPublisher eventPublisher, T entity) where T : BaseEntity =>
            eventPublisher.Publish(new EntityUpdatedEvent<T>(entity));

        public static void EntityDeleted<T>(this IEventPublisher eventPublisher, T entity) where T : BaseEntity =>
            eventPublisher.Publish(new EntityDeletedEvent<T>(entity));

        public static void MessageTokensAdded<TToken>(this IEventPublisher eventPublisher, Nop.Core.Domain.Messages.MessageTemplate message, IList<TToken> tokens) =>
            eventPublisher.Publish(new Nop.Services.Messages.MessageTokensAddedEvent<TToken>(message, tokens));
    }
}

namespace Nop.Core.Caching
{
    public interface IStaticCacheManager
    {
        T Get<T>(string key, Func<T> acquire);
        /// <summary>
        /// cacheTime is ignored here and the value is kept until it is removed; in nopCommerce,
        /// cached entries expire once their cache time has passed.
        /// </summary>
        T Get<T>(string key, Func<T> acquire, int? cacheTime) => Get(key, acquire);
        bool IsSet(string key);
        void RemoveByPrefix(string prefix);
        void Clear();

        CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters) =>
            new(string.Format(cacheKey.Key, cacheKeyParameters.Select(p => p is BaseEntity entity ? entity.Id : p).ToArray()), cacheKey.Prefixes.ToArray());

        Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire) => Get(key.Key, acquire);

        Task<T> GetAsync<T>(CacheKey key, Func<T> acquire) => Task.FromResult(Get(key.Key, acquire));

        Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters)
        {
            RemoveByPrefix(PrepareKeyForDefaultCache(cacheKey, cacheKeyParameters).Key);
            return Task.CompletedTask;
        }

        Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters)
        {
            RemoveByPrefix(prefixParameters.Length > 0 ? string.Format(prefix, prefixParameters) : prefix);
            return Task.CompletedTask;
        }
    }

    /// <summary>A cache key with the prefixes that clear it.</summary>
    public class CacheKey
    {
        public CacheKey(string key, params string[] prefixes)
        {
            Key = key;
            Prefixes.AddRange(prefixes.Where(p => !string.IsNullOrEmpty(p)));
        }

        public string Key { get; protected set; }
        public List<string> Prefixes { get; } = new();
    }

    /// <summary>Keeps values in memory for the life of the host.</summary>
    public class MemoryCacheManager : IStaticCacheManager
    {
        private readonly ConcurrentDictionary<string, object> _values = new();
        private readonly ConcurrentDictionary<string, List<string>> _prefixes = new();

        public T Get<T>(string key, Func<T> acquire) => (T)_values.GetOrAdd(key, _ => acquire());

        public async Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire)
        {
            if (_values.TryGetValue(key.Key, out var value))
                return (T)value;
            var result = await acquire();
            _prefixes[key.Key] = key.Prefixes;
            _values[key.Key] = result;
            return result;
        }

        public Task<T> GetAsync<T>(CacheKey key, Func<T> acquire) => GetAsync(key, () => Task.FromResult(acquire()));

        public bool IsSet(string key) => _values.ContainsKey(key);

        /// <summary>Removes the keys that start with the prefix or were cached under a prefix that does.</summary>
        public void RemoveByPrefix(string prefix)
        {
            foreach (var key in _values.Keys.Where(k => k.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase) ||
                         _prefixes.TryGetValue(k, out var prefixes) && prefixes.Any(p => p.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase))))
                _values.TryRemove(key, out _);
        }

        public void Clear() => _values.Clear();
    }

    public interface ILocker
    {
        /// <summary>Runs the action unless another holds the resource's lock; false when it didn't run.</summary>
        bool PerformActionWithLock(string resource, TimeSpan expirationTime, Action action);
    }

    /// <summary>Locks held in memory for the life of the host; a lock older than its expiration time is free again.</summary>
    public class MemoryLocker : ILocker
    {
        private readonly ConcurrentDictionary<string, DateTime> _locks = new();

        public bool PerformActionWithLock(string resource, TimeSpan expirationTime, Action action)
        {
            var now = DateTime.UtcNow;
            if (_locks.TryGetValue(resource, out var expires) && expires > now)
                return false;
            if (!_locks.TryAdd(resource, now + expirationTime) && !_locks.TryUpdate(resource, now + expirationTime, expires))
                return false;
            try
            {
                action();
                return true;
            }
            finally
            {
                _locks.TryRemove(resource, out _);
            }
        }
    }
}

namespace Nop.Services.Caching
{
    using Nop.Core.Caching;
    using Nop.Services.Events;

    /// <summary>Clears an entity's cached data when it is inserted, updated or deleted.</summary>
    public abstract class CacheEventConsumer<TEntity> : IConsumer<EntityInsertedEvent<TEntity>>, IConsumer<EntityUpdatedEvent<TEntity>>,
        IConsumer<EntityDeletedEvent<TEntity>> where TEntity : BaseEntity
    {
        protected virtual Task ClearCacheAsync(TEntity entity) => Task.CompletedTask;

        protected Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters) =>
            Nop.Core.Infrastructure.EngineContext.Current.Resolve<IStaticCacheManager>().RemoveByPrefixAsync(prefix, prefixParameters);

        public Task HandleEventAsync(EntityInsertedEvent<TEntity> eventMessage) => ClearCacheAsync(eventMessage.Entity);

        public Task HandleEventAsync(EntityUpdatedEvent<TEntity> eventMessage) => ClearCacheAsync(eventMessage.Entity);

        public Task HandleEventAsync(EntityDeletedEvent<TEntity> eventMessage) => ClearCacheAsync(eventMessage.Entity);
    }
}
