using System.Data;
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Data;

/// <summary>
/// Represents an entity builder for SmartCampaignReport
/// </summary>
public class SmartCampaignReportBuilder : NopEntityBuilder<SmartCampaignReport>
{
    #region Methods

    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table.WithColumn(nameof(SmartCampaignReport.FullMessage))
            .AsString(1000)
            .Nullable()
            .WithColumn(nameof(SmartCampaignReport.SmartCampaignId))
            .AsInt32()
            .ForeignKey<SmartCampaign>(onDelete: Rule.Cascade);
    }

    #endregion
}
