/*
 * Defines the table for campaign requirements: four optional text columns with length limits, a
 * required link to the owning campaign, and an optional link to a parent requirement in the same
 * table, so requirements can form a tree; System.Data supplies the delete rules.
 */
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
        // Deleting a campaign cascades to all its requirements, but the parent link uses
        // Rule.None, so a requirement still referenced by a child cannot be deleted on its own;
        // top-level requirements leave ParentId null.
        table.WithColumn(nameof(SmartCampaignRequirement.RequirementCategory))
            .AsString(25)
            .Nullable()
            .WithColumn(nameof(SmartCampaignRequirement.RequirementProperty))
            .AsString(100)
            .Nullable()
            .WithColumn(nameof(SmartCampaignRequirement.RequirementOperator))
            .AsString(20)
            .Nullable()
            .WithColumn(nameof(SmartCampaignRequirement.RequirementValue))
            .AsString(400)
            .Nullable()
            .WithColumn(nameof(SmartCampaignRequirement.SmartCampaignId))
            .AsInt32()
            .ForeignKey<SmartCampaign>(onDelete: Rule.Cascade)
            .WithColumn(nameof(SmartCampaignRequirement.ParentId))
            .AsInt32()
            .Nullable()
            .ForeignKey<SmartCampaignRequirement>(onDelete: Rule.None);
    }

    #endregion
}
