/*
 * Adds the StoreId, IsNewsletterSubscriber and OrderTotal columns to the existing CampaignCart
 * table during a plugin update. Up checks for each column before adding it, so if some columns
 * already exist, only the missing ones are added.
 */
using FluentMigrator;
using Nop.Data.Migrations;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Data
{
    [NopMigration("2025/12/29 12:34:16:6415429", "MelveVo.SmartCampaigns 323 schema", MigrationProcessType.Update)]
    public class SchemaMigration323 : Migration
    {
        public override void Up()
        {
            if (!Schema.Table("CampaignCart").Column("StoreId").Exists())
            {
                Alter.Table("CampaignCart")
                    .AddColumn("StoreId")
                    .AsString(500)
                    .Nullable();
            }
            // The default value gives existing rows false here, whereas the nullable StoreId and
            // OrderTotal columns start as null.
            if (!Schema.Table("CampaignCart").Column("IsNewsletterSubscriber").Exists())
            {
                Alter.Table("CampaignCart")
                    .AddColumn("IsNewsletterSubscriber")
                    .AsBoolean()
                    .WithDefaultValue(false);
            }
            if (!Schema.Table("CampaignCart").Column("OrderTotal").Exists())
            {
                Alter.Table("CampaignCart")
                    .AddColumn("OrderTotal")
                    .AsDecimal(18,2)
                    .Nullable();
            }

        }

        /// <summary>
        /// Down is empty, so reverting this migration leaves the added columns in place.
        /// </summary>
        public override void Down()
        {
        }
    }
}
