// Host stand-in: schema migrations through FluentMigrator, written from the parts' callers.
using System.Globalization;
using System.Reflection;
using FluentMigrator;
using FluentMigrator.Builders.Create;
using FluentMigrator.Builders.Create.Table;
using FluentMigrator.Runner;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Data.Mapping;
using Nop.Data.Mapping.Builders;
using Nop.Data.Extensions;

namespace Nop.Data.Migrations
{
    public enum MigrationProcessType
    {
        NoMatter,
        Installation,
        Update
    }

    /// <summary>A migration whose version is the date and time it was written ("yyyy/MM/dd HH:mm:ss:fffffff").</summary>
    public class NopMigrationAttribute : MigrationAttribute
    {
        public NopMigrationAttribute(string dateTime, string description, MigrationProcessType targetMigrationProcess = MigrationProcessType.NoMatter)
            : base(GetVersion(dateTime), description)
        {
            TargetMigrationProcess = targetMigrationProcess;
        }

        public MigrationProcessType TargetMigrationProcess { get; }

        private static long GetVersion(string dateTime) =>
            DateTime.ParseExact(dateTime, "yyyy/MM/dd HH:mm:ss:fffffff", CultureInfo.InvariantCulture).Ticks;
    }

    /// <summary>The host's migration runner as the parts' migrations take it in.</summary>
    public interface IMigrationManager { }

    /// <summary>
    /// Empty in this stub; nopCommerce's migration manager applies up and down migrations from the
    /// assemblies it is given.
    /// </summary>
    public class MigrationManager : IMigrationManager { }

    /// <summary>Runs the migrations of one assembly on the shop's file.</summary>
    public static class MigrationRunner
    {
        public static void MigrateUp(Assembly assembly, IServiceProvider services)
        {
            using var provider = Runner(assembly, services);
            provider?.GetRequiredService<IMigrationRunner>().MigrateUp();
        }

        /// <summary>The runner of the assembly's migrations; a migration's constructor takes the host's services.</summary>
        private static ServiceProvider Runner(Assembly assembly, IServiceProvider services)
        {
            if (!assembly.GetTypes().Any(t => typeof(IMigration).IsAssignableFrom(t) && !t.IsAbstract))
                return null;
            var collection = new ServiceCollection();
            foreach (var parameter in assembly.GetTypes().Where(t => typeof(IMigration).IsAssignableFrom(t) && !t.IsAbstract)
                         .SelectMany(t => t.GetConstructors()).SelectMany(c => c.GetParameters()).Select(p => p.ParameterType).Distinct())
                collection.AddTransient(parameter, _ => services.GetService(parameter));
            return collection
                .AddSingleton(services)
                .AddFluentMigratorCore()
                .ConfigureRunner(rb => rb.AddSQLite()
                    .WithGlobalConnectionString(Nop.Data.NopDataConnection.ConnectionString)
                    .ScanIn(assembly).For.Migrations())
                .BuildServiceProvider(false);
        }

        /// <summary>Takes back an uninstalled part's migrations (their Down), newest first.</summary>
        public static void MigrateDown(Assembly assembly)
        {
            using var provider = Runner(assembly, Nop.Core.Infrastructure.EngineContext.Current.Provider);
            provider?.GetRequiredService<IMigrationRunner>().MigrateDown(0);
        }
    }

    /// <summary>The host's own tables.</summary>
    [NopMigration("2020/01/31 11:24:16:2551771", "Host base schema", MigrationProcessType.Installation)]
    public class HostSchemaMigration : AutoReversingMigration
    {
        public override void Up()
        {
            foreach (var type in typeof(BaseEntity).Assembly.GetTypes()
                         .Where(t => typeof(BaseEntity).IsAssignableFrom(t) && !t.IsAbstract))
                Create.TableFor(type);
        }
    }
}

namespace Nop.Data.Mapping.Builders
{
    public interface IEntityBuilder
    {
        void MapEntity(CreateTableExpressionBuilder table);
    }

    /// <summary>A part's columns that differ from the defaults for an entity.</summary>
    public abstract class NopEntityBuilder<TEntity> : IEntityBuilder where TEntity : BaseEntity
    {
        public abstract void MapEntity(CreateTableExpressionBuilder table);
    }
}

namespace Nop.Data.Extensions
{
    public static class FluentMigratorExtensions
    {
        /// <summary>Makes the column a foreign key to the entity's table.</summary>
        public static ICreateTableColumnOptionOrForeignKeyCascadeOrWithColumnSyntax ForeignKey<TPrimary>(this ICreateTableColumnOptionOrWithColumnSyntax column,
            string primaryTableName = null, string primaryColumnName = null, System.Data.Rule onDelete = System.Data.Rule.Cascade) where TPrimary : BaseEntity =>
            column.Indexed().ForeignKey(primaryTableName ?? NameCompatibilityManager.GetTableName(typeof(TPrimary)), primaryColumnName ?? nameof(BaseEntity.Id))
                .OnDelete(onDelete);

        public static void TableFor<TEntity>(this ICreateExpressionRoot expressionRoot) where TEntity : BaseEntity =>
            expressionRoot.TableFor(typeof(TEntity));

        /// <summary>Creates the entity's table: Id, the builder's columns, then one column per other stored property.</summary>
        public static void TableFor(this ICreateExpressionRoot expressionRoot, Type type)
        {
            var builder = (CreateTableExpressionBuilder)expressionRoot.Table(NameCompatibilityManager.GetTableName(type));
            builder.WithColumn(nameof(BaseEntity.Id)).AsInt32().PrimaryKey().Identity();

            // The builder is sought only in the entity's own assembly; nopCommerce finds entity
            // builders across all loaded assemblies through its type finder.
            var entityBuilder = type.Assembly.GetTypes().FirstOrDefault(t => !t.IsAbstract &&
                typeof(NopEntityBuilder<>).MakeGenericType(type).IsAssignableFrom(t));
            if (entityBuilder != null)
                ((IEntityBuilder)Activator.CreateInstance(entityBuilder)).MapEntity(builder);

            foreach (var property in NameCompatibilityManager.GetColumns(type))
            {
                var name = NameCompatibilityManager.GetColumnName(type, property.Name);
                if (builder.Expression.Columns.Any(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
                    continue;
                var propertyType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                var column = builder.WithColumn(name);
                var typed = propertyType switch
                {
                    _ when propertyType == typeof(string) => column.AsString(int.MaxValue),
                    _ when propertyType == typeof(bool) => column.AsBoolean(),
                    _ when propertyType == typeof(decimal) => column.AsDecimal(18, 4),
                    _ when propertyType == typeof(double) || propertyType == typeof(float) => column.AsDouble(),
                    _ when propertyType == typeof(long) => column.AsInt64(),
                    _ when propertyType == typeof(DateTime) || propertyType == typeof(DateTimeOffset) => column.AsDateTime2(),
                    _ when propertyType == typeof(Guid) => column.AsGuid(),
                    _ when propertyType == typeof(byte[]) => column.AsBinary(int.MaxValue),
                    _ when propertyType == typeof(TimeSpan) => column.AsTime(),
                    _ => column.AsInt32()
                };
                if (!property.PropertyType.IsValueType || Nullable.GetUnderlyingType(property.PropertyType) != null)
                    typed.Nullable();
                else
                    typed.NotNullable();
            }
        }
    }
}
