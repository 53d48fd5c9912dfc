using FluentMigrator.Builders.Create.Table;
using Nop.Data.Mapping.Builders;
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Data;

/// <summary>
/// Represents an entity builder for SmartCampaignUnsubscriber
/// </summary>
public class SmartCampaignUnsubscriberBuilder : NopEntityBuilder<SmartCampaignUnsubscriber>
{
    #region Methods

    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table.WithColumn(nameof(SmartCampaignUnsubscriber.Email))
            .AsString(255)
            .NotNullable()
            .Indexed() // Index for faster email lookup
            .WithColumn(nameof(SmartCampaignUnsubscriber.StoreId))
            .AsInt32()
            .NotNullable();
    }

    #endregion
}
