/*
 * Adds two not-null integer columns, defaulting to 0, to the active-customer table, creating each
 * only when absent so reruns change nothing; Down leaves them in place.
 */
using FluentMigrator;
using Nop.Data.Migrations;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Data;

/// <summary>
/// Additive GDPR consent columns on the active-customer table:
/// <c>ConsentState</c> and <c>EvaluatedAt</c>.
/// </summary>
[NopMigration("2026/09/02 12:10:44:1085071", "MelveVo.SmartCampaigns GDPR consent gating", MigrationProcessType.Update)]
public class SchemaMigrationGdprConsent : Migration
{
    public override void Up()
    {
        // Each column is checked separately, so a table holding only one of them still gets the
        // other.
        if (!Schema.Table(SchemaMigration.ActiveCustomerTableName).Column(SchemaMigration.ConsentStateName).Exists())
        {
            // The default fills existing rows, which a not-null column needs on a populated table.
            Alter.Table(SchemaMigration.ActiveCustomerTableName)
                .AddColumn(SchemaMigration.ConsentStateName).AsInt32().NotNullable().WithDefaultValue(0);
        }

        if (!Schema.Table(SchemaMigration.ActiveCustomerTableName).Column(SchemaMigration.EvaluatedAtName).Exists())
        {
            Alter.Table(SchemaMigration.ActiveCustomerTableName)
                .AddColumn(SchemaMigration.EvaluatedAtName).AsInt32().NotNullable().WithDefaultValue(0);
        }
    }

    public override void Down()
    {
        // Additive and non-destructive.
    }
}
