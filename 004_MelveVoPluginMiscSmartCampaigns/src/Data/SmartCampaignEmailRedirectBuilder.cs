using FluentMigrator.Builders.Create.Table;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Data;

/// <summary>
/// Represents an entity builder for SmartCampaignEmailRedirect
/// </summary>
public class SmartCampaignEmailRedirectBuilder : NopEntityBuilder<SmartCampaignEmailRedirect>
{
    #region Methods

    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table.WithColumn(nameof(SmartCampaignEmailRedirect.OldEmail))
            .AsString(255)
            .NotNullable()
            .Indexed() // Index for faster email lookup
            .WithColumn(nameof(SmartCampaignEmailRedirect.NewEmail))
            .AsString(255)
            .NotNullable()
            .WithColumn(nameof(SmartCampaignEmailRedirect.StoreId))
            .AsInt32()
            .NotNullable();
    }

    #endregion
}
