/*
 * Creates the CampaignEmailRedirect table, which holds pairs of old and new email addresses for
 * each campaign, along with two indexes on the old address. The whole block is skipped if the
 * table already exists, so the indexes are only created together with the table and never added to
 * a table that already exists.
 */
using FluentMigrator;
using Nop.Data.Migrations;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Data
{
    [NopMigration("2026/04/24 12:00:00:0000001", "MelveVo.SmartCampaigns 400 schema", MigrationProcessType.Update)]
    public class SchemaMigration400 : Migration
    {
        public override void Up()
        {
            if (!Schema.Table("CampaignEmailRedirect").Exists())
            {
                Create.Table("CampaignEmailRedirect")
                    .WithColumn("Id").AsInt32().NotNullable().PrimaryKey().Identity()
                    .WithColumn("CampaignId").AsInt32().NotNullable()
                    .WithColumn("OldEmail").AsString(255).NotNullable()
                    .WithColumn("NewEmail").AsString(255).NotNullable();

                Create.Index("IX_CampaignEmailRedirect_OldEmail")
                    .OnTable("CampaignEmailRedirect")
                    .OnColumn("OldEmail").Ascending();

                // The index is unique over CampaignId plus OldEmail, so a campaign can hold at
                // most one row per old address. The same old address may still appear under
                // different campaigns.
                Create.Index("IX_CampaignEmailRedirect_Campaign_OldEmail")
                    .OnTable("CampaignEmailRedirect")
                    .OnColumn("CampaignId").Ascending()
                    .OnColumn("OldEmail").Ascending()
                    .WithOptions().Unique();
            }
        }

        public override void Down()
        {
        }
    }
}
