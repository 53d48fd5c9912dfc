/*
 * Builds the same CampaignEmailRedirect table as SchemaMigration400, with identical columns and
 * index names, but as a separate migration so the table is created wherever the earlier step left
 * it absent. If the table exists, Up returns at once and changes nothing, and it does not check
 * whether either index is there.
 */
using FluentMigrator;
using Nop.Data.Migrations;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Data
{
    /// <summary>
    /// Idempotent repair: creates CampaignEmailRedirect if it is missing (e.g. migration 2026/04/24 was not applied).
    /// </summary>
    [NopMigration("2026/10/28 23:18:46:5293817", "MelveVo.SmartCampaigns email redirect table repair", MigrationProcessType.Update)]
    public class SchemaMigrationEmailRedirectRepair : Migration
    {
        public override void Up()
        {
            if (Schema.Table("CampaignEmailRedirect").Exists())
            {
                return;
            }

            Create.Table("CampaignEmailRedirect")
                .WithColumn("Id").AsInt32().NotNullable().PrimaryKey().Identity()
                .WithColumn("CampaignId").AsInt32().NotNullable()
                .WithColumn("OldEmail").AsString(255).NotNullable()
                .WithColumn("NewEmail").AsString(255).NotNullable();

            Create.Index("IX_CampaignEmailRedirect_OldEmail")
                .OnTable("CampaignEmailRedirect")
                .OnColumn("OldEmail").Ascending();

            // As in SchemaMigration400, the database rejects a second redirect row for the same
            // campaign and old address.
            Create.Index("IX_CampaignEmailRedirect_Campaign_OldEmail")
                .OnTable("CampaignEmailRedirect")
                .OnColumn("CampaignId").Ascending()
                .OnColumn("OldEmail").Ascending()
                .WithOptions().Unique();
        }

        public override void Down()
        {
        }
    }
}
