using FluentMigrator;
using Nop.Data.Migrations;
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using static Nop.Data.Extensions.FluentMigratorExtensions;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Data
{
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
            _smartCampaignDataProvider.UninstallAsync().Wait();

            DropTables();

            this.Create.TableFor<SmartCampaign>();
            this.Create.TableFor<SmartCampaignProduct>();
            this.Create.TableFor<SmartCampaignReport>();
            this.Create.TableFor<SmartCampaignRequirement>();


            this.Create.TableFor<MessageQueue>();

            this.Create.TableFor<SmartCampaignUnsubscriber>();
            this.Create.TableFor<SmartCampaignEmailRedirect>();

            Create.Index("IX_FnSmartEmail")
                .OnTable("FnMessageQueue")
                .OnColumn(nameof(MessageQueue.MessageId)).Ascending()
                .OnColumn(nameof(MessageQueue.Email)).Ascending()
                .WithOptions().Unique();


            _smartCampaignDataProvider.InstallAsync().Wait();


        }


        public override void Down()
        {
            _smartCampaignDataProvider.UninstallAsync().Wait();

            DropTables();
        }


        private void DropTables()
        {
            if (Schema.Table(nameof(SmartCampaignRequirement)).Column(nameof(SmartCampaignRequirement.ForAllCart)).Exists())
                this.Delete.Table(nameof(SmartCampaignRequirement));

            if (Schema.Table(nameof(SmartCampaignReport)).Column(nameof(SmartCampaignReport.SmartCampaignId)).Exists())
                this.Delete.Table(nameof(SmartCampaignReport));

            if (Schema.Table(nameof(SmartCampaignProduct)).Column(nameof(SmartCampaignProduct.SmartCampaignId)).Exists())
                this.Delete.Table(nameof(SmartCampaignProduct));

            if (Schema.Table(nameof(SmartCampaign)).Column(nameof(SmartCampaign.AttachedDownloadId)).Exists())
                this.Delete.Table(nameof(SmartCampaign));


            if (Schema.Table(nameof(MessageQueue)).Column(nameof(MessageQueue.OrderId)).Exists())
                this.Delete.Table(nameof(MessageQueue));


            if (Schema.Table(nameof(SmartCampaignUnsubscriber)).Column(nameof(SmartCampaignUnsubscriber.StoreId)).Exists())
                this.Delete.Table(nameof(SmartCampaignUnsubscriber));
            if (Schema.Table(nameof(SmartCampaignEmailRedirect)).Column(nameof(SmartCampaignEmailRedirect.StoreId)).Exists())
                this.Delete.Table(nameof(SmartCampaignEmailRedirect));
        }
    }
}
