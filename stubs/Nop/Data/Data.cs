// Host stand-in: the data layer, one SQLite file through linq2db, written from the parts' callers.
using System.Reflection;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider.SQLite;
using LinqToDB.Mapping;
using LinqToDB.Metadata;
using Nop.Core;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using Nop.Services.Events;

namespace Nop.Data.Mapping
{
    /// <summary>A part's table and column names that differ from its class and property names.</summary>
    public interface INameCompatibility
    {
        Dictionary<Type, string> TableNames { get; }
        Dictionary<(Type, string), string> ColumnName { get; }
    }

    /// <summary>Which entity properties are stored, and under which table and column names.</summary>
    public static class NameCompatibilityManager
    {
        private static readonly Dictionary<Type, string> _tableNames = new();
        private static readonly Dictionary<(Type, string), string> _columnNames = new();

        public static void Add(INameCompatibility names)
        {
            // A later Add overwrites the names that an earlier one gave for the same type or
            // property.
            foreach (var (type, name) in names.TableNames)
                _tableNames[type] = name;
            foreach (var (key, name) in names.ColumnName)
                _columnNames[key] = name;
        }

        public static string GetTableName(Type type) => _tableNames.TryGetValue(type, out var name) ? name : type.Name;

        public static string GetColumnName(Type type, string propertyName) =>
            _columnNames.TryGetValue((type, propertyName), out var name) ? name : propertyName;

        /// <summary>Stored: a public read-write property of a plain type, not an enum wrapper of a sibling "...Id".</summary>
        public static bool IsColumn(PropertyInfo property)
        {
            if (property.GetMethod?.IsPublic != true || property.SetMethod?.IsPublic != true || property.GetIndexParameters().Length > 0)
                return false;
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            // An enum property Status is not stored when its class also has StatusId, so only the
            // int id goes to the table.
            if (type.IsEnum)
                return property.DeclaringType?.GetProperty(property.Name + "Id") == null;
            return type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) ||
                   type == typeof(Guid) || type == typeof(byte[]) || type == typeof(TimeSpan) || type == typeof(DateTimeOffset);
        }

        public static IEnumerable<PropertyInfo> GetColumns(Type type) =>
            type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(IsColumn);
    }

    /// <summary>Tells linq2db the tables and columns of every entity.</summary>
    public class NopMetadataReader : IMetadataReader
    {
        public MappingAttribute[] GetAttributes(Type type) =>
            typeof(BaseEntity).IsAssignableFrom(type)
                ? [new TableAttribute(NameCompatibilityManager.GetTableName(type))]
                : [];

        public MappingAttribute[] GetAttributes(Type type, MemberInfo memberInfo)
        {
            if (!typeof(BaseEntity).IsAssignableFrom(type) || memberInfo is not PropertyInfo property)
                return [];
            if (!NameCompatibilityManager.IsColumn(property))
                return [new NotColumnAttribute()];
            var column = new ColumnAttribute(NameCompatibilityManager.GetColumnName(type, property.Name));
            if (property.Name == nameof(BaseEntity.Id))
                return [column, new PrimaryKeyAttribute(), new IdentityAttribute()];
            return [column];
        }

        public MemberInfo[] GetDynamicColumns(Type type) => [];

        public string GetObjectID() => nameof(NopMetadataReader);
    }
}

namespace Nop.Data
{
    /// <summary>The connection of one scope to the shop's SQLite file.</summary>
    public class NopDataConnection : DataConnection
    {
        private static MappingSchema _mappingSchema;

        /// <summary>A string comparison with a StringComparison, as the parts' queries write it: the ignore-case kinds compare lower-cased.</summary>
        static NopDataConnection() =>
            LinqToDB.Linq.Expressions.MapMember((string text, string value, StringComparison comparison) => text.Equals(value, comparison),
                (text, value, comparison) => comparison == StringComparison.OrdinalIgnoreCase || comparison == StringComparison.InvariantCultureIgnoreCase ||
                                             comparison == StringComparison.CurrentCultureIgnoreCase ? text.ToLower() == value.ToLower() : text == value);

        /// <summary>
        /// Every new connection reads this, so it must be set before the first one is made.
        /// </summary>
        public static string ConnectionString { get; set; }

        private static MappingSchema Schema
        {
            get
            {
                if (_mappingSchema != null)
                    return _mappingSchema;
                var schema = new MappingSchema();
                schema.AddMetadataReader(new Mapping.NopMetadataReader());
                return _mappingSchema = schema;
            }
        }

        public NopDataConnection() : base(new DataOptions()
            .UseSQLite(ConnectionString, SQLiteProvider.Microsoft)
            .UseMappingSchema(Schema))
        {
        }
    }

    /// <summary>Async repository of an entity.</summary>
    public partial interface IRepository<TEntity> where TEntity : BaseEntity
    {
        IQueryable<TEntity> Table { get; }
        Task<TEntity> GetByIdAsync(int? id, Func<Nop.Core.Caching.IStaticCacheManager, Nop.Core.Caching.CacheKey> getCacheKey = null);
        Task<IPagedList<TEntity>> GetAllPagedAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>> func = null, int pageIndex = 0, int pageSize = int.MaxValue) =>
            (func?.Invoke(Table) ?? Table).ToPagedListAsync(pageIndex, pageSize);
        Task InsertAsync(TEntity entity, bool publishEvent = true);
        Task UpdateAsync(TEntity entity, bool publishEvent = true);
        Task DeleteAsync(TEntity entity, bool publishEvent = true);
        /// <summary>
        /// getCacheKey and includeDeleted are ignored here: there is no cache and no soft-delete
        /// filter, unlike nopCommerce's repository.
        /// </summary>
        Task<TEntity> GetByIdAsync(int? id, Func<Nop.Core.Caching.IStaticCacheManager, Nop.Core.Caching.CacheKey> getCacheKey, bool includeDeleted = true) => GetByIdAsync(id);
        /// <summary>
        /// Rows come back in the order the query yields them, not in the order of ids as
        /// nopCommerce returns them; ids with no row are simply absent.
        /// </summary>
        Task<IList<TEntity>> GetByIdsAsync(IList<int> ids, Func<Nop.Core.Caching.IStaticCacheManager, Nop.Core.Caching.CacheKey> getCacheKey = null, bool includeDeleted = true) =>
            Task.FromResult<IList<TEntity>>(Table.Where(e => ids.Contains(e.Id)).ToList());
        Task<IList<TEntity>> GetAllAsync(Func<IQueryable<TEntity>, Task<IQueryable<TEntity>>> func, Func<Nop.Core.Caching.IStaticCacheManager, Nop.Core.Caching.CacheKey> getCacheKey = null, bool includeDeleted = true) =>
            func(Table).ContinueWith<IList<TEntity>>(query => query.Result.ToList());
        /// <summary>
        /// getOnlyTotalCount and includeDeleted are ignored, so the page rows are always loaded.
        /// Unlike in ToPagedListAsync, pageSize is used as given.
        /// </summary>
        Task<IPagedList<TEntity>> GetAllPagedAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>> func = null, int pageIndex = 0, int pageSize = int.MaxValue, bool getOnlyTotalCount = false, bool includeDeleted = true)
        {
            var query = func == null ? Table : func(Table);
            return Task.FromResult<IPagedList<TEntity>>(new PagedList<TEntity>(query.Skip(pageIndex * pageSize).Take(pageSize).ToList(), pageIndex, pageSize, query.Count()));
        }
        async Task DeleteAsync(IList<TEntity> entities, bool publishEvent = true)
        {
            foreach (var entity in entities)
                await DeleteAsync(entity, publishEvent);
        }
        async Task<int> DeleteAsync(System.Linq.Expressions.Expression<Func<TEntity, bool>> predicate)
        {
            var entities = Table.Where(predicate).ToList();
            await DeleteAsync(entities, false);
            return entities.Count;
        }
        /// <summary>
        /// Deletes row by row without events; resetIdentity is ignored.
        /// </summary>
        Task TruncateAsync(bool resetIdentity = false) => DeleteAsync(Table.ToList(), false);
    }

    /// <summary>One repository over linq2db serving both the async and the sync interface.</summary>
    public partial class EntityRepository<TEntity> : IRepository<TEntity>, Nop.Core.Data.IRepository<TEntity> where TEntity : BaseEntity
    {
        private readonly NopDataConnection _connection;
        private readonly IEventPublisher _eventPublisher;

        public EntityRepository(NopDataConnection connection, IEventPublisher eventPublisher)
        {
            _connection = connection;
            _eventPublisher = eventPublisher;
        }

        public IQueryable<TEntity> Table => _connection.GetTable<TEntity>();

        public IQueryable<TEntity> TableNoTracking => Table;

        public Task<TEntity> GetByIdAsync(int? id, Func<Nop.Core.Caching.IStaticCacheManager, Nop.Core.Caching.CacheKey> getCacheKey = null) => Task.FromResult(GetById(id));

        public TEntity GetById(object id) =>
            id is int key && key > 0 ? Table.FirstOrDefault(e => e.Id == key) : null;

        public async Task InsertAsync(TEntity entity, bool publishEvent = true)
        {
            ArgumentNullException.ThrowIfNull(entity);
            entity.Id = _connection.InsertWithInt32Identity(entity);
            if (publishEvent)
                await _eventPublisher.PublishAsync(new EntityInsertedEvent<TEntity>(entity));
        }

        public async Task UpdateAsync(TEntity entity, bool publishEvent = true)
        {
            ArgumentNullException.ThrowIfNull(entity);
            _connection.Update(entity);
            if (publishEvent)
                await _eventPublisher.PublishAsync(new EntityUpdatedEvent<TEntity>(entity));
        }

        public async Task DeleteAsync(TEntity entity, bool publishEvent = true)
        {
            ArgumentNullException.ThrowIfNull(entity);
            // Always removes the row, whereas nopCommerce's repository marks soft-deletable
            // entities as deleted instead.
            _connection.Delete(entity);
            if (publishEvent)
                await _eventPublisher.PublishAsync(new EntityDeletedEvent<TEntity>(entity));
        }

        /// <summary>
        /// Unlike EfRepository, these sync methods publish entity events, since they call the async
        /// ones with publishEvent true, and they block until the handlers finish.
        /// </summary>
        public void Insert(TEntity entity) => InsertAsync(entity).GetAwaiter().GetResult();

        public void Update(TEntity entity) => UpdateAsync(entity).GetAwaiter().GetResult();

        public void Delete(TEntity entity) => DeleteAsync(entity).GetAwaiter().GetResult();
    }
}

namespace Nop.Core.Data
{
    /// <summary>Sync repository of an entity.</summary>
    public partial interface IRepository<TEntity> where TEntity : BaseEntity
    {
        IQueryable<TEntity> Table { get; }
        IQueryable<TEntity> TableNoTracking { get; }
        TEntity GetById(object id);
        void Insert(TEntity entity);
        void Update(TEntity entity);
        void Delete(TEntity entity);
    }
}

namespace System.Linq
{
    using Nop.Core;

    /// <summary>The async queries and the awaited projection the parts' services use.</summary>
    public static class AsyncIQueryableExtensions
    {
        /// <summary>
        /// Every method here runs its query synchronously and returns a completed task, so an
        /// awaiting caller blocks on the database.
        /// </summary>
        public static Task<List<TSource>> ToListAsync<TSource>(this IQueryable<TSource> source) => Task.FromResult(source.ToList());

        public static Task<IPagedList<T>> ToPagedListAsync<T>(this IQueryable<T> source, int pageIndex, int pageSize)
        {
            pageSize = Math.Max(Math.Min(pageSize, int.MaxValue - 1), 1);
            var count = source.Count();
            var page = source.Skip(pageIndex * pageSize).Take(pageSize).ToList();
            return Task.FromResult<IPagedList<T>>(new PagedList<T>(page, pageIndex, pageSize, count));
        }

        public static async IAsyncEnumerable<TResult> SelectAwait<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, ValueTask<TResult>> selector)
        {
            foreach (var item in source)
                yield return await selector(item);
        }

        public static Task<TSource[]> ToArrayAsync<TSource>(this IQueryable<TSource> source) => Task.FromResult(source.ToArray());
        public static Task<TSource> FirstOrDefaultAsync<TSource>(this IQueryable<TSource> source) => Task.FromResult(source.FirstOrDefault());
        public static Task<TSource> FirstOrDefaultAsync<TSource>(this IQueryable<TSource> source, System.Linq.Expressions.Expression<Func<TSource, bool>> predicate) =>
            Task.FromResult(source.FirstOrDefault(predicate));
        public static Task<bool> AnyAsync<TSource>(this IQueryable<TSource> source) => Task.FromResult(source.Any());
        public static Task<bool> AnyAsync<TSource>(this IQueryable<TSource> source, System.Linq.Expressions.Expression<Func<TSource, bool>> predicate) =>
            Task.FromResult(source.Any(predicate));
        public static Task<int> CountAsync<TSource>(this IQueryable<TSource> source) => Task.FromResult(source.Count());
        public static Task<int> CountAsync<TSource>(this IQueryable<TSource> source, System.Linq.Expressions.Expression<Func<TSource, bool>> predicate) =>
            Task.FromResult(source.Count(predicate));
        public static Task<decimal> SumAsync<TSource>(this IQueryable<TSource> source, System.Linq.Expressions.Expression<Func<TSource, decimal>> selector) =>
            Task.FromResult(source.Sum(selector));
        public static Task<int> SumAsync<TSource>(this IQueryable<TSource> source, System.Linq.Expressions.Expression<Func<TSource, int>> selector) =>
            Task.FromResult(source.Sum(selector));
        public static Task<Dictionary<TKey, TValue>> ToDictionaryAsync<TSource, TKey, TValue>(this IQueryable<TSource> source, Func<TSource, TKey> keySelector,
            Func<TSource, TValue> valueSelector) where TKey : notnull => Task.FromResult(source.AsEnumerable().ToDictionary(keySelector, valueSelector));
    }
}
