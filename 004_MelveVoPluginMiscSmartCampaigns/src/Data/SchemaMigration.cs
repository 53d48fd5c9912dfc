/*
 * Installs the plugin's schema as a nopCommerce installation migration. Up runs the data
 * provider's uninstall step and drops existing plugin tables. It then creates the seven entity
 * tables and a unique index on message-queue rows, and runs the provider's install step last. Down
 * runs the uninstall step and drops the tables. The provider's async calls are blocked on with
 * Wait because the migration methods are synchronous.
 */
using FluentMigrator;
using Nop.Data.Mapping;
using Nop.Data.Migrations;
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using static Nop.Data.Extensions.FluentMigratorExtensions;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Data
{
    /// <summary>
    /// The timestamp string is the migration's version key, and Installation makes it run when the
    /// plugin is installed.
    /// </summary>
    [NopMigration("2020/05/31 23:32:23:6451432", "MelveVo.SmartCampaigns base schema", MigrationProcessType.Installation)]
    public class SchemaMigration : Migration
    {
        protected IMigrationManager _migrationManager;
        protected SmartCampaignDataProvider _smartCampaignDataProvider;

        public SchemaMigration(IMigrationManager migrationManager
            , SmartCampaignDataProvider smartCampaignDataProvider)
        {
            _migrationManager = migrationManager;
            _smartCampaignDataProvider = smartCampaignDataProvider;
        }

        public override void Up()
        {
            // Uninstall runs before any table is dropped or created, and install runs again at the
            // end of Up, after the new tables exist.
            _smartCampaignDataProvider.UninstallAsync().Wait();

            DropTables();

            // SmartCampaign is created first because MessageQueue's foreign key, set in
            // MessageQueueBuilder, needs the campaign table to exist.
            this.Create.TableFor<SmartCampaign>();
            this.Create.TableFor<SmartCampaignProduct>();
            this.Create.TableFor<SmartCampaignReport>();
            this.Create.TableFor<SmartCampaignRequirement>();


            this.Create.TableFor<MessageQueue>();

            this.Create.TableFor<SmartCampaignUnsubscriber>();
            this.Create.TableFor<SmartCampaignEmailRedirect>();

            // Rows must be unique on the pair (MessageId, Email), so inserting the same message
            // for the same address twice fails in the database. The table name is written out here
            // and must match the one in BaseNameCompatibility.
            Create.Index("IX_FnSmartEmail")
                .OnTable("FnMessageQueue")
                .OnColumn(nameof(MessageQueue.MessageId)).Ascending()
                .OnColumn(nameof(MessageQueue.Email)).Ascending()
                .WithOptions().Unique();


            // Runs after all tables and the index exist.
            _smartCampaignDataProvider.InstallAsync().Wait();


        }


        public override void Down()
        {
            _smartCampaignDataProvider.UninstallAsync().Wait();

            DropTables();
        }


        /// <summary>
        /// Each table is dropped only if a chosen column is found on it, and this check also serves
        /// as the test that the table exists. A table that lacks that column is kept.
        /// </summary>
        private void DropTables()
        {
            // The requirement, report and product tables are dropped before the campaign table.
            if (Schema.Table(NameCompatibilityManager.GetTableName(typeof(SmartCampaignRequirement))).Column(nameof(SmartCampaignRequirement.ForAllCart)).Exists())
                this.Delete.Table(NameCompatibilityManager.GetTableName(typeof(SmartCampaignRequirement)));

            if (Schema.Table(NameCompatibilityManager.GetTableName(typeof(SmartCampaignReport))).Column(nameof(SmartCampaignReport.SmartCampaignId)).Exists())
                this.Delete.Table(NameCompatibilityManager.GetTableName(typeof(SmartCampaignReport)));

            if (Schema.Table(NameCompatibilityManager.GetTableName(typeof(SmartCampaignProduct))).Column(nameof(SmartCampaignProduct.SmartCampaignId)).Exists())
                this.Delete.Table(NameCompatibilityManager.GetTableName(typeof(SmartCampaignProduct)));

            if (Schema.Table(NameCompatibilityManager.GetTableName(typeof(SmartCampaign))).Column(nameof(SmartCampaign.AttachedDownloadId)).Exists())
                this.Delete.Table(NameCompatibilityManager.GetTableName(typeof(SmartCampaign)));


            if (Schema.Table(NameCompatibilityManager.GetTableName(typeof(MessageQueue))).Column(nameof(MessageQueue.OrderId)).Exists())
                this.Delete.Table(NameCompatibilityManager.GetTableName(typeof(MessageQueue)));


            if (Schema.Table(NameCompatibilityManager.GetTableName(typeof(SmartCampaignUnsubscriber))).Column(nameof(SmartCampaignUnsubscriber.StoreId)).Exists())
                this.Delete.Table(NameCompatibilityManager.GetTableName(typeof(SmartCampaignUnsubscriber)));
            if (Schema.Table(NameCompatibilityManager.GetTableName(typeof(SmartCampaignEmailRedirect))).Column(nameof(SmartCampaignEmailRedirect.StoreId)).Exists())
                this.Delete.Table(NameCompatibilityManager.GetTableName(typeof(SmartCampaignEmailRedirect)));
        }
    }
}
