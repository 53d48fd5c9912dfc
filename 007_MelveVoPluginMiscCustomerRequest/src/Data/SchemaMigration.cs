/*
 * Builds the plugin's eight tables at installation and drops them on removal. Up first clears out
 * any tables that already exist, then creates RequestType before the tables that reference it.
 * Down reuses the same drop step.
 */
using FluentMigrator;
using Nop.Data.Extensions;
using Nop.Data.Migrations;
using System.Reflection.Emit;
using MelveVo.Plugin.Misc.CustomerRequests.Domain;

namespace MelveVo.Plugin.Misc.CustomerRequests.Data
{
    /// <summary>
    /// The Installation process type ties this migration to the plugin's install step.
    /// </summary>
    [NopMigration("2020/09/15 17:04:23:6451431", "MelveVo.CustomerRequests base schema", MigrationProcessType.Installation)]
    public class SchemaMigration : Migration
    {
        public override void Up()
        {
            // Dropping first lets Up succeed even when tables from an earlier install are still
            // present.
            DeleteExistingTables();

            Create.TableFor<RequestType>();
            Create.TableFor<RequestTypeProduct>();
            Create.TableFor<RequestTypeCategory>();
            Create.TableFor<RequestTypeManufacturer>();
            Create.TableFor<RequestTypeCondition>();
            Create.TableFor<RequestTypeAttribute>();
            Create.TableFor<RequestTypeAttributeValue>();
            Create.TableFor<CustomerRequest>();
        }

        public override void Down()
        {
            DeleteExistingTables();
        }

        /// <summary>
        /// Delete tables (if they exist)
        /// </summary>
        private void DeleteExistingTables()
        {
            // Names run in reverse creation order, so tables with foreign keys to RequestType are
            // dropped before RequestType itself.
            foreach (var table in new[] { nameof(CustomerRequest), nameof(RequestTypeAttributeValue), nameof(RequestTypeAttribute),
                         nameof(RequestTypeCondition), nameof(RequestTypeManufacturer), nameof(RequestTypeCategory), nameof(RequestTypeProduct), nameof(RequestType) })
            {
                // The Exists check skips absent tables, so the step works on a fresh database or
                // after a partial install.
                if (Schema.Table(table).Exists())
                    Delete.Table(table);
            }
        }
    }
}
