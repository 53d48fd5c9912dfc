// Host stand-in: the sync-era data layer (a part's own EF Core context and its repositories), written from the parts' callers.
using Autofac;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;

namespace Nop.Data
{
    public interface IDbContext
    {
        DbSet<TEntity> Set<TEntity>() where TEntity : BaseEntity;
        int SaveChanges();
        int ExecuteSqlCommand(string sql, bool doNotEnsureTransaction = false, int? timeout = null, params object[] parameters);
        IQueryable<TEntity> EntityFromSql<TEntity>(string sql, params object[] parameters) where TEntity : BaseEntity;
    }

    /// <summary>The host's default context; the host's own tables are reached through the repositories.</summary>
    public class NopObjectContext : DbContext, IDbContext
    {
        public NopObjectContext() : base(new DbContextOptionsBuilder<NopObjectContext>().UseSqlite(NopDataConnection.ConnectionString).Options) { }

        public new DbSet<TEntity> Set<TEntity>() where TEntity : BaseEntity => base.Set<TEntity>();

        public int ExecuteSqlCommand(string sql, bool doNotEnsureTransaction = false, int? timeout = null, params object[] parameters) =>
            Database.ExecuteSqlRaw(sql, parameters);

        public IQueryable<TEntity> EntityFromSql<TEntity>(string sql, params object[] parameters) where TEntity : BaseEntity =>
            Set<TEntity>().FromSqlRaw(sql, parameters);
    }

    /// <summary>Sync repository over a part's own context; the part's services publish the entity events.</summary>
    public class EfRepository<TEntity> : Nop.Core.Data.IRepository<TEntity> where TEntity : BaseEntity
    {
        private readonly IDbContext _context;

        public EfRepository(IDbContext context) => _context = context;

        public IQueryable<TEntity> Table => _context.Set<TEntity>();

        public IQueryable<TEntity> TableNoTracking => _context.Set<TEntity>().AsNoTracking();

        public TEntity GetById(object id) => _context.Set<TEntity>().Find(id);

        public void Insert(TEntity entity)
        {
            _context.Set<TEntity>().Add(entity ?? throw new ArgumentNullException(nameof(entity)));
            _context.SaveChanges();
        }

        public void Update(TEntity entity)
        {
            _context.Set<TEntity>().Update(entity ?? throw new ArgumentNullException(nameof(entity)));
            _context.SaveChanges();
        }

        public void Delete(TEntity entity)
        {
            _context.Set<TEntity>().Remove(entity ?? throw new ArgumentNullException(nameof(entity)));
            _context.SaveChanges();
        }
    }

    public interface INopDataProvider
    {
        /// <summary>Runs a stored procedure: SQL Server only, the stand-in's SQLite file has none.</summary>
        Task<IList<T>> QueryProcAsync<T>(string procedureName, params LinqToDB.Data.DataParameter[] parameters) =>
            throw new NotSupportedException("Stored procedures run on SQL Server only.");
    }

    public static class SqlParameterHelper
    {
        public static LinqToDB.Data.DataParameter GetInt32Parameter(string parameterName, int? parameterValue) =>
            new(parameterName, parameterValue, LinqToDB.DataType.Int32);
    }

    /// <summary>The sync-era data provider: makes the parameters of a part's raw SQL.</summary>
    public interface IDataProvider
    {
        System.Data.Common.DbParameter GetParameter();
    }

    /// <summary>The stand-in's provider: one SQLite file.</summary>
    public class SqLiteNopDataProvider : INopDataProvider, IDataProvider
    {
        public System.Data.Common.DbParameter GetParameter() => new Microsoft.Data.Sqlite.SqliteParameter();
    }
}

namespace Nop.Data.DataProviders
{
    /// <summary>SQL Server, which the stand-in doesn't run; code checks for it to choose its T-SQL paths.</summary>
    public class MsSqlNopDataProvider : Nop.Data.INopDataProvider
    {
        protected LinqToDB.Data.DataConnection CreateDataConnection() => throw new NotSupportedException("The stand-in doesn't run SQL Server.");
        public void ExecuteSqlScript(string sql) => throw new NotSupportedException("The stand-in's database is SQLite.");
    }

    public class MySqlNopDataProvider : Nop.Data.INopDataProvider
    {
        public void ExecuteSqlScript(string sql) => throw new NotSupportedException("The stand-in's database is SQLite.");
    }
}

namespace Nop.Data.Mapping
{
    /// <summary>A part's EF Core mapping of an entity; text columns may be empty, as the parts' code was written before nullable references.</summary>
    public abstract class NopEntityTypeConfiguration<TEntity> : IEntityTypeConfiguration<TEntity> where TEntity : BaseEntity
    {
        public virtual void Configure(EntityTypeBuilder<TEntity> builder)
        {
            foreach (var property in typeof(TEntity).GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanWrite))
                builder.Property(property.Name).IsRequired(false);
        }
    }
}

namespace Nop.Data.Extensions
{
    public static class DbContextExtensions
    {
        /// <summary>Runs a script whose statements may be split by GO lines.</summary>
        public static void ExecuteSqlScript(this IDbContext context, string sql)
        {
            foreach (var command in System.Text.RegularExpressions.Regex.Split(sql, @"^\s*GO\s*$",
                         System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                if (!string.IsNullOrWhiteSpace(command))
                    context.ExecuteSqlCommand(command);
        }

        public static void ExecuteSqlScriptFromFile(this IDbContext context, string filePath)
        {
            if (File.Exists(filePath))
                context.ExecuteSqlScript(File.ReadAllText(filePath));
        }
    }
}

namespace Nop.Web.Framework.Infrastructure.Extensions
{
    public static class DataContextExtensions
    {
        /// <summary>Makes a part's context the IDbContext of that name.</summary>
        public static void RegisterPluginDataContext<TContext>(this ContainerBuilder builder, string contextName) where TContext : DbContext, Nop.Data.IDbContext =>
            builder.Register(c => (Nop.Data.IDbContext)c.Resolve<TContext>()).Named<Nop.Data.IDbContext>(contextName).InstancePerLifetimeScope();

        /// <summary>The stand-in's database is the shop's SQLite file, with lazy loading of virtual navigations.</summary>
        public static void UseSqlServerWithLazyLoading(this DbContextOptionsBuilder optionsBuilder, IServiceCollection services) =>
            optionsBuilder.UseLazyLoadingProxies().UseSqlite(Nop.Data.NopDataConnection.ConnectionString);
    }
}

namespace Nop.Core.Data.Extensions
{
    public static class DataProviderExtensions
    {
        public static System.Data.Common.DbParameter GetOutputInt32Parameter(this Nop.Data.IDataProvider dataProvider, string parameterName)
        {
            var parameter = dataProvider.GetParameter();
            parameter.ParameterName = parameterName;
            parameter.Direction = System.Data.ParameterDirection.Output;
            parameter.DbType = System.Data.DbType.Int32;
            return parameter;
        }
    }
}
