/*
 * Holds two update migrations, each adding one column to the campaign table only when the column
 * is missing. This lets both run against databases that already have the column. Their Down
 * methods do nothing, so a rollback keeps the columns.
 */
using FluentMigrator;
using Nop.Data.Migrations;
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using static Nop.Data.Extensions.FluentMigratorExtensions;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Data
{
    [NopMigration("2021/04/05 13:21:23:6455432", "MelveVo.SmartCampaigns 312 schema", MigrationProcessType.Update)]
    public class SchemaMigration119 : Migration
    {
        public SchemaMigration119()
        {

        }


        public override void Up()
        {
            // Existing rows receive the column default, false.
            if (!Schema.Table(nameof(SmartCampaign)).Column("AttachedDownloadId").Exists())
                Alter.Table(nameof(SmartCampaign)).AddColumn("AttachedDownloadId").AsBoolean().WithDefaultValue(false);
        }


        public override void Down()
        {
        }
    }


    [NopMigration("2023/07/15 22:47:16:6445439", "MelveVo.SmartCampaigns 318 schema", MigrationProcessType.Update)]
    public class SchemaMigration318 : Migration
    {
        public SchemaMigration318()
        {

        }


        public override void Up()
        {
            // Existing rows receive the column default, 0.
            if (!Schema.Table(nameof(SmartCampaign)).Column(nameof(SmartCampaign.DontSendBeforeDateUtc)).Exists())
                Alter.Table(nameof(SmartCampaign)).AddColumn(nameof(SmartCampaign.DontSendBeforeDateUtc)).AsInt32().WithDefaultValue(0);
        }


        public override void Down()
        {
        }
    }
}
