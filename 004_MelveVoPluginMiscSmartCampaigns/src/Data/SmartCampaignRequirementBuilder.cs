using System.Data;
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Data;

/// <summary>
/// Represents an entity builder for SmartCampaignRequirement
/// </summary>
public class SmartCampaignRequirementBuilder : NopEntityBuilder<SmartCampaignRequirement>
{
    #region Methods

    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table.WithColumn(nameof(SmartCampaignRequirement.RequiredFirstName))
            .AsString(25)
            .Nullable()
            .WithColumn(nameof(SmartCampaignRequirement.RequiredLastName))
            .AsString(100)
            .Nullable()
            .WithColumn(nameof(SmartCampaignRequirement.RequiredPhone))
            .AsString(20)
            .Nullable()
            .WithColumn(nameof(SmartCampaignRequirement.RequiredRegistrationMessage))
            .AsString(400)
            .Nullable()
            .WithColumn(nameof(SmartCampaignRequirement.CampaignId))
            .AsInt32()
            .ForeignKey<SmartCampaign>(onDelete: Rule.Cascade)
            .WithColumn(nameof(SmartCampaignRequirement.ParentId))
            .AsInt32()
            .Nullable()
            .ForeignKey<SmartCampaignRequirement>(onDelete: Rule.None);
    }

    #endregion
}
