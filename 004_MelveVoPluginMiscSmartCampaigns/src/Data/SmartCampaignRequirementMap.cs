/*
 * Maps SmartCampaignRequirement rows to a table where each requirement belongs to one
 * SmartCampaign and can own child requirements linked by ParentId, forming a tree; the category,
 * property, operator and value strings are stored under length limits.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using Nop.Data.Mapping;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Data
{
    public class SmartCampaignRequirementMap : NopEntityTypeConfiguration<SmartCampaignRequirement>
    {
        public override void Configure(EntityTypeBuilder<SmartCampaignRequirement> builder)
        {
            builder.ToTable(nameof(SmartCampaignRequirement));

            builder.HasKey(bcr => bcr.Id);
            builder.Property(bcr => bcr.RequirementCategory).HasMaxLength(25);
            // InteractionType is left out of the table and not stored.
            builder.Ignore(bcr => bcr.InteractionType);

            builder.HasOne(bcr => bcr.SmartCampaign)
                .WithMany(bc => bc.SmartCampaignRequirements)
                .HasForeignKey(bcr => bcr.SmartCampaignId)
                .IsRequired()
            ;

            // WithOne names no navigation back, so a child requirement points to its parent only
            // through ParentId.
            builder.HasMany(bcr => bcr.ChildRequirements)
                .WithOne()
                .HasForeignKey(bcr => bcr.ParentId);

            // Length limits for the property, operator and value text are 100, 20 and 400
            // characters.
            builder.Property(bcr => bcr.RequirementProperty).HasMaxLength(100);
            builder.Property(bcr => bcr.RequirementOperator).HasMaxLength(20);
            builder.Property(bcr => bcr.RequirementValue).HasMaxLength(400);

            base.Configure(builder);
        }
    }
}
