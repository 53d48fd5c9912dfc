using FluentMigrator;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Data.DataProviders;
using Nop.Data.Migrations;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Data;

/// <summary>
/// Adds the <c>FinalRecipientCount</c> column to the campaign-run table and its
/// recalculation trigger. Idempotent: checks for the column first. The trigger DDL is
/// MS SQL specific, so it is executed only on that provider.
/// </summary>
[NopMigration("2026/07/17 12:00:00:0000001", "MelveVo.SmartCampaigns final recipient enforcement",
    MigrationProcessType.Update)]
public class SchemaMigrationFinalRecipient : Migration
{
    public override void Up()
    {
        if (!Schema.Table(SchemaMigration.CampaignRunTableName).Column(SchemaMigration.FinalRecipientCountName).Exists())
        {
            Alter.Table(SchemaMigration.CampaignRunTableName)
                .AddColumn(SchemaMigration.FinalRecipientCountName).AsInt32().NotNullable().WithDefaultValue(0);
        }

        // Trigger DDL is SQL Server specific and only applied when that provider is set.
        if (EngineContext.Current.Resolve<INopDataProvider>() is MsSqlNopDataProvider)
        {
            Execute.Sql($@"
IF OBJECT_ID(N'[dbo].[TR_{SchemaMigration.RecipientTableName}_RecalcCampaignRecipientCount]', N'TR') IS NOT NULL
    DROP TRIGGER [dbo].[TR_{SchemaMigration.RecipientTableName}_RecalcCampaignRecipientCount]");

            Execute.Sql($@"
CREATE TRIGGER [dbo].[TR_{SchemaMigration.RecipientTableName}_RecalcCampaignRecipientCount]
ON [dbo].[{SchemaMigration.RecipientTableName}]
AFTER INSERT, UPDATE, DELETE
AS
BEGIN
    SET NOCOUNT ON;

    UPDATE cr
    SET FinalRecipientCount = admitted.[Count]
    FROM [dbo].[{SchemaMigration.CampaignRunTableName}] cr
    INNER JOIN (
        SELECT p.CampaignRunId, COUNT(1) AS [Count]
        FROM [dbo].[{SchemaMigration.RecipientTableName}] p
        JOIN (
            SELECT DISTINCT CampaignId, CampaignRunId FROM inserted
            UNION
            SELECT DISTINCT CampaignId, CampaignRunId FROM deleted
        ) AS affected ON p.CampaignRunId = affected.CampaignRunId
        GROUP BY p.CampaignRunId
    ) AS admitted ON cr.Id = admitted.CampaignRunId
END");
        }
    }

    public override void Down()
    {
        // Non-destructive: leave column in place.
    }
}
