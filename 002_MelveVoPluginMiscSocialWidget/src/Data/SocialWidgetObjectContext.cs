using System.Data;
using MelveVo.Plugin.Misc.SocialWidget.Domain;
using MelveVo.Plugin.Misc.SocialWidget.Logger;
using Microsoft.EntityFrameworkCore;
using Nop.Core;
using Nop.Data;
using Nop.Data.Extensions;

namespace MelveVo.Plugin.Misc.SocialWidget.Data
{
    public class SocialWidgetObjectContext : DbContext, IDbContext
    {
        #region Ctor

        public SocialWidgetObjectContext(DbContextOptions<SocialWidgetObjectContext> options) : base(options)
        {
        }

        #endregion

        #region Utilities

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.ApplyConfiguration(new SocialWidgetRecMap());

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

        private string TableName => Model.FindEntityType(typeof(SocialWidgetRec)).GetTableName();

        /// <summary>
        /// Creates the table
        /// </summary>
        public void Install()
        {
            this.ExecuteSqlScript(this.GenerateCreateScript());
        }

        /// <summary>
        /// Drops the table
        /// </summary>
        public void Uninstall()
        {
            this.ExecuteSqlCommand($"DROP TABLE IF EXISTS \"{TableName}\"");
        }

        /// <summary>
        /// Brings the locale resources and the table up to the version
        /// </summary>
        public void UpdateInstallationScript(int version)
        {
            new InstallLocaleResources("", false).Update();

            switch (version)
            {
                case 201:
                    this.ExecuteSqlScript(this.GenerateCreateScript().Replace("CREATE TABLE ", "CREATE TABLE IF NOT EXISTS "));
                    break;
            }
        }

        #endregion
    }
}
