// Host stand-in: the activity log, the system log, news, blog and the static cache, written from the parts' callers.
using System.Collections.Concurrent;
using Nop.Core;
using Nop.Core.Domain.Blogs;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.News;
using Nop.Core.Events;
using Nop.Core.Infrastructure;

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
    }
}

namespace Nop.Core.Caching
{
    /// <summary>A cache key: its text, formatted with the parameters, and the prefixes that clear it.</summary>
    public class CacheKey
    {
        public CacheKey(string key, params string[] prefixes)
        {
            Key = key;
            Prefixes = prefixes.Where(p => !string.IsNullOrEmpty(p)).ToList();
        }

        public string Key { get; protected set; }
        public List<string> Prefixes { get; protected set; }

        public CacheKey Create(params object[] keyObjects) =>
            new(keyObjects.Length == 0 ? Key : string.Format(Key, keyObjects.Select(o => o is IEnumerable<int> ids ? string.Join(",", ids) : o).ToArray()), Prefixes.ToArray());
    }

    public interface IStaticCacheManager
    {
        T Get<T>(string key, Func<T> acquire);
        void RemoveByPrefix(string prefix);

        CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters) => cacheKey.Create(cacheKeyParameters);
        Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire);
        Task<T> GetAsync<T>(CacheKey key, Func<T> acquire) => GetAsync(key, () => Task.FromResult(acquire()));
        Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters)
        {
            RemoveByPrefix(prefixParameters.Length == 0 ? prefix : string.Format(prefix, prefixParameters));
            return Task.CompletedTask;
        }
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

        /// <summary>Removes the keys that start with the prefix or were cached under a prefix that does.</summary>
        public void RemoveByPrefix(string prefix)
        {
            foreach (var key in _values.Keys.Where(k => k.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase) ||
                         _prefixes.TryGetValue(k, out var prefixes) && prefixes.Any(p => p.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase))))
                _values.TryRemove(key, out _);
        }
    }
}

namespace Nop.Services.Caching
{
    /// <summary>Clears cached values when an entity of type T is inserted, updated or deleted.</summary>
    public abstract class CacheEventConsumer<TEntity> : Nop.Services.Events.IConsumer<EntityInsertedEvent<TEntity>>,
        Nop.Services.Events.IConsumer<EntityUpdatedEvent<TEntity>>, Nop.Services.Events.IConsumer<EntityDeletedEvent<TEntity>>
        where TEntity : BaseEntity
    {
        protected virtual Task ClearCacheAsync(TEntity entity) => Task.CompletedTask;

        protected virtual Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters) =>
            EngineContext.Current.Resolve<Nop.Core.Caching.IStaticCacheManager>().RemoveByPrefixAsync(prefix, prefixParameters);

        public Task HandleEventAsync(EntityInsertedEvent<TEntity> eventMessage) => ClearCacheAsync(eventMessage.Entity);

        public Task HandleEventAsync(EntityUpdatedEvent<TEntity> eventMessage) => ClearCacheAsync(eventMessage.Entity);

        public Task HandleEventAsync(EntityDeletedEvent<TEntity> eventMessage) => ClearCacheAsync(eventMessage.Entity);
    }
}
