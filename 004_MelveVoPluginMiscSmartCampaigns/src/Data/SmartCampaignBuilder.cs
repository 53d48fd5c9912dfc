using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Data;

/// <summary>
/// Represents a smart campaign entity builder
/// </summary>
public class SmartCampaignBuilder : NopEntityBuilder<SmartCampaign>
{
    #region Methods

    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table
            .WithColumn(nameof(SmartCampaign.JsonData)).AsString(int.MaxValue).NotNullable()
            .WithColumn(nameof(SmartCampaign.OfferHtml)).AsString(int.MaxValue).NotNullable()
            .WithColumn(nameof(SmartCampaign.ConfigHash)).AsString(int.MaxValue).NotNullable()
            .WithColumn(nameof(SmartCampaign.ActiveVersion)).AsInt32().NotNullable()
            .WithColumn(nameof(SmartCampaign.SystemKeyword)).AsString(500).Nullable()
            .WithColumn(nameof(SmartCampaign.Active)).AsBoolean().NotNullable()
            .WithColumn(nameof(SmartCampaign.Price)).AsDecimal(18, 2).Nullable()
            .WithColumn(nameof(SmartCampaign.CurrencyCode)).AsString(3).Nullable();
    }

    #endregion
}
