/*
 * Maps SmartCampaignReport rows to a table named after the entity, each row holding a report level
 * id, a creation time and a message for one required SmartCampaign.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using Nop.Data.Mapping;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Data
{
    public class SmartCampaignReportMap : NopEntityTypeConfiguration<SmartCampaignReport>
    {
        public override void Configure(EntityTypeBuilder<SmartCampaignReport> builder)
        {
            builder.ToTable(nameof(SmartCampaignReport));
            builder.HasKey(bcr => bcr.Id);

            builder.Property(bcr => bcr.SmartCampaignId);
            builder.Property(bcr => bcr.ReportLevelId);
            builder.Property(bcr => bcr.CreatedOnUtc);
            // The column holds at most 1000 characters of message text.
            builder.Property(bcr => bcr.FullMessage).HasMaxLength(1000);

            // ReportLevel is left out of the table, so only ReportLevelId is stored for the level.
            builder.Ignore(bcr => bcr.ReportLevel);

            builder.HasOne(sc => sc.SmartCampaign)
                .WithMany(sc => sc.SmartCampaignReportRecords)
                .HasForeignKey(scr => scr.SmartCampaignId)
                .IsRequired();

            base.Configure(builder);
        }
    }
}
