using MelveVo.Plugin.Misc.Stickers.Domain;
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Data.Extensions;
using Nop.Data.Mapping;
using System.Data;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace MelveVo.Plugin.Misc.Stickers.Data
{
    public class StickersObjectContext : DbContext, IDbContext
    {
        #region Ctor
        public StickersObjectContext(DbContextOptions<StickersObjectContext> options) : base(options)
        {
        }

        #endregion

        #region Utilities

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.ApplyConfiguration(new StickerRecordMap());
            modelBuilder.ApplyConfiguration(new StickerProductMap());
            modelBuilder.ApplyConfiguration(new StickerCategoryMap());
            modelBuilder.ApplyConfiguration(new StickerManufacturerMap());
            modelBuilder.ApplyConfiguration(new StickerConditionMap());

            base.OnModelCreating(modelBuilder);
        }

        /// <summary>
        /// Append the passed parameters to the SQL text
        /// </summary>
        /// <param name="sql">The raw SQL</param>
        /// <param name="parameters">The parameters to append</param>
        /// <returns>The SQL with parameters</returns>
        protected virtual string CreateSqlWithParameters(string sql, params object[] parameters)
        {
            //add parameters to sql  
            for (var i = 0; i <= (parameters?.Length ?? 0) - 1; i++)
            {
                if (!(parameters[i] is System.Data.Common.DbParameter parameter))
                    continue;

                sql += i > 0 ? "," : string.Empty;

                sql += $" @{parameter.ParameterName}";

                //whether parameter is output
                if (parameter.Direction == ParameterDirection.InputOutput || parameter.Direction == ParameterDirection.Output)
                    sql += " OUTPUT";
            }

            return sql;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Get DbSet
        /// </summary>
        /// <typeparam name="TEntity">Entity type</typeparam>
        /// <returns>DbSet</returns>
        public virtual new DbSet<TEntity> Set<TEntity>() where TEntity : BaseEntity
        {
            return base.Set<TEntity>();
        }

        /// <summary>
        /// Generate a script to create all tables for the current model
        /// </summary>
        /// <returns>A SQL script</returns>
        public virtual string GenerateCreateScript()
        {
            return Database.GenerateCreateScript();
        }

        /// <summary>
        /// Creates a LINQ query for the query type based
        /// on raw SQL queries
        /// </summary>
        /// <param name="sql">The raw SQL query</param>
        /// <param name="parameters">The values to be assigned to parameters</param>
        /// <returns>An IQueryable representing the raw SQL query</returns>
        public virtual IQueryable<TQuery> QueryFromSql<TQuery>(string sql, params object[] parameters) where TQuery : class
        {
            return Database.SqlQueryRaw<TQuery>(CreateSqlWithParameters(sql, parameters), parameters);
        }

        /// <summary>
        /// Creates a LINQ query for the entity based on a raw SQL query
        /// </summary>
        /// <param name="sql">The raw SQL query</param>
        /// <param name="parameters">The values to be assigned to parameters</param>
        /// <returns>An IQueryable representing the raw SQL query</returns>
        public virtual IQueryable<TEntity> EntityFromSql<TEntity>(string sql, params object[] parameters) where TEntity : BaseEntity
        {
            return this.Set<TEntity>().FromSqlRaw(CreateSqlWithParameters(sql, parameters), parameters);
        }

        /// <summary>
        /// Executes the given SQL against the database within a transaction
        /// </summary>
        /// <param name="sql">The SQL to execute</param>
        /// <param name="parameters">Parameters to use with the SQL</param>
        /// <returns>The number of rows affected</returns>
        public virtual int ExecuteSqlCommand(string sql, bool doNotEnsureTransaction = false, int? timeout = null, params object[] parameters)
        {
            //use with transaction
            using (var transaction = Database.BeginTransaction())
            {
                var result = Database.ExecuteSqlRaw(sql, parameters);
                transaction.Commit();
                return result;
            }
        }

        #endregion

        #region SqlScript

        /// <summary>
        /// Install script file
        /// </summary>
        public void Install()
        {
            this.Uninstall();
            //create the tables
            this.ExecuteSqlScript(this.GenerateCreateScript());
            //fill all tables with some data
            this.InstallData();
        }

        /// <summary>
        /// Uninstall script file
        /// </summary>
        public void Uninstall()
        {
            //drop tables
            this.UninstallData();
        }

        /// <summary>
        /// Install data (Data scripts)
        /// </summary>
        private void InstallData()
        {
            var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
            this.ExecuteSqlScriptFromFile(fileProvider.MapPath("~/Plugins/Misc.Stickers/Install/SQL/InstallDataScript.sql"));
        }

        /// <summary>
        /// Uninstall data (Data scripts)
        /// </summary>
        private void UninstallData()
        {
            var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
            if (!(EngineContext.Current.Resolve<INopDataProvider>() is Nop.Data.DataProviders.MsSqlNopDataProvider))
            {
                //the script is T-SQL: other providers drop the plugin's tables
                foreach (var entityType in Model.GetEntityTypes().OrderBy(e => e.ClrType == typeof(StickerRecord)))
                    this.ExecuteSqlCommand($"DROP TABLE IF EXISTS \"{entityType.GetTableName()}\"");
                return;
            }
            this.ExecuteSqlScriptFromFile(fileProvider.MapPath("~/Plugins/Misc.Stickers/Install/SQL/UninstallDataScript.sql"));
        }

        /// <summary>
        /// Update data (Data scripts)
        /// </summary>
        public void UpdateInstallationScript(int version)
        {
            var localeResourcesProvider = new InstallLocaleResources(DormeFenDefaults.PluginSystemName, resetCache: false);
            localeResourcesProvider.Update();

            var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();

            switch (version)
            {
                case 204:
                    this.ExecuteSqlScriptFromFile(fileProvider.MapPath("~/Plugins/Misc.Stickers/Install/SQL/UpdateDataScript_v.2.0.4.sql"));
                    this.InstallData();
                    break;
            }
        }

        #endregion
    }
}
