/*
 * Defines the database table for the SmartCampaign entity: when the plugin's schema is created,
 * the nopCommerce migration framework calls MapEntity to add each column with its type and
 * nullability.
 */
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
        // Name, Subject and Body use int.MaxValue as their length, so they become unlimited-length
        // text columns; only FiltersConditionBetweenProducts may be null, and it holds at most
        // three characters.
        table
            .WithColumn(nameof(SmartCampaign.Name)).AsString(int.MaxValue).NotNullable()
            .WithColumn(nameof(SmartCampaign.Subject)).AsString(int.MaxValue).NotNullable()
            .WithColumn(nameof(SmartCampaign.Body)).AsString(int.MaxValue).NotNullable()
            .WithColumn(nameof(SmartCampaign.EmailAccountId)).AsInt32().NotNullable()
            .WithColumn(nameof(SmartCampaign.FiltersConditionBetweenProducts)).AsString(3).Nullable();
    }

    #endregion
}
