using System.Data;
using MelveVo.Plugin.Misc.Articles.Domain;
using Microsoft.EntityFrameworkCore;
using Nop.Core;
using Nop.Data;
using Nop.Data.Extensions;

namespace MelveVo.Plugin.Misc.Articles.Data
{
    /// <summary>
    /// The articles' own context
    /// </summary>
    public class ArticleObjectContext : DbContext, IDbContext
    {
        #region Ctor

        public ArticleObjectContext(DbContextOptions<ArticleObjectContext> options) : base(options)
        {
        }

        #endregion

        #region Utilities

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.ApplyConfiguration(new ArticleMap());
            modelBuilder.ApplyConfiguration(new ArticleGroupMap());
            modelBuilder.ApplyConfiguration(new ArticletoGroupMap());
            modelBuilder.ApplyConfiguration(new ArticleProductMap());
            modelBuilder.ApplyConfiguration(new ArticleCategoryMap());
            modelBuilder.ApplyConfiguration(new ArticleManufacturerMap());
            modelBuilder.ApplyConfiguration(new ArticleCommentMap());
            modelBuilder.ApplyConfiguration(new ArticleTemplateMap());

            base.OnModelCreating(modelBuilder);
        }

        /// <summary>
        /// Append the passed parameters to the SQL text
        /// </summary>
        protected virtual string CreateSqlWithParameters(string sql, params object[] parameters)
        {
            for (var i = 0; i <= (parameters?.Length ?? 0) - 1; i++)
            {
                if (!(parameters[i] is System.Data.Common.DbParameter parameter))
                    continue;

                sql += i > 0 ? "," : string.Empty;

                sql += $" @{parameter.ParameterName}";

                if (parameter.Direction == ParameterDirection.InputOutput || parameter.Direction == ParameterDirection.Output)
                    sql += " OUTPUT";
            }

            return sql;
        }

        #endregion

        #region Methods

        public virtual new DbSet<TEntity> Set<TEntity>() where TEntity : BaseEntity
        {
            return base.Set<TEntity>();
        }

        /// <summary>
        /// Generate a script to create all tables for the current model
        /// </summary>
        public virtual string GenerateCreateScript()
        {
            return Database.GenerateCreateScript();
        }

        /// <summary>
        /// Creates a LINQ query for the entity based on a raw SQL query
        /// </summary>
        public virtual IQueryable<TEntity> EntityFromSql<TEntity>(string sql, params object[] parameters) where TEntity : BaseEntity
        {
            return this.Set<TEntity>().FromSqlRaw(CreateSqlWithParameters(sql, parameters), parameters);
        }

        /// <summary>
        /// Runs a stored procedure and returns its rows
        /// </summary>
        public virtual IList<TEntity> ExecuteStoredProcedureList<TEntity>(string commandText, params object[] parameters) where TEntity : BaseEntity
        {
            return EntityFromSql<TEntity>("EXEC " + commandText, parameters).ToList();
        }

        /// <summary>
        /// Runs a scalar function and returns its value
        /// </summary>
        public virtual T ExecuteFunction<T>(string functionName, params object[] parameters)
        {
            return Database.SqlQueryRaw<T>(CreateSqlWithParameters("SELECT dbo." + functionName + "(", parameters) + ") AS Value", parameters).AsEnumerable().FirstOrDefault();
        }

        /// <summary>
        /// Executes the given SQL against the database within a transaction
        /// </summary>
        public virtual int ExecuteSqlCommand(string sql, bool doNotEnsureTransaction = false, int? timeout = null, params object[] parameters)
        {
            using (var transaction = Database.BeginTransaction())
            {
                var result = Database.ExecuteSqlRaw(sql, parameters);
                transaction.Commit();
                return result;
            }
        }

        #endregion

        #region SqlScript

        private IEnumerable<string> TableNames => Model.GetEntityTypes().OrderByDescending(e => e.GetForeignKeys().Count()).Select(e => e.GetTableName()).Distinct();

        /// <summary>
        /// Creates the tables
        /// </summary>
        public void Install()
        {
            this.ExecuteSqlScript(this.GenerateCreateScript());
        }

        /// <summary>
        /// Drops the tables
        /// </summary>
        public void Uninstall()
        {
            foreach (var tableName in TableNames)
                this.ExecuteSqlCommand($"DROP TABLE IF EXISTS \"{tableName}\"");
        }

        /// <summary>
        /// Brings the locale resources and the tables up to the version
        /// </summary>
        public void UpdateInstallationScript(int version)
        {
            new InstallLocaleResources("", false).Update();
            this.ExecuteSqlScript(this.GenerateCreateScript().Replace("CREATE TABLE ", "CREATE TABLE IF NOT EXISTS ").Replace("CREATE INDEX ", "CREATE INDEX IF NOT EXISTS "));
        }

        #endregion
    }
}
