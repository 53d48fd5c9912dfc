/*
 * Maps campaigns to a table named after the class in the plugin context's default schema, keyed by
 * Id, with required name, subject, body and email account.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Data
{
    public class SmartCampaignMap : NopEntityTypeConfiguration<SmartCampaign>
    {
        public override void Configure(EntityTypeBuilder<SmartCampaign> builder)
        {
            builder.ToTable(nameof(SmartCampaign), SmartCampaignObjectContext.DEFAULT_SCHEMA);
            builder.HasKey(pt => pt.Id);

            builder.Property(o => o.Name).IsRequired();
            builder.Property(o => o.Subject).IsRequired();
            builder.Property(o => o.Body).IsRequired();
            builder.Property(o => o.EmailAccountId).IsRequired();
            builder.Property(o => o.FiltersConditionBetweenProducts).HasMaxLength(3);
            // SmartCampaignType gets no column, so this mapping neither stores nor loads it.
            builder.Ignore(o => o.SmartCampaignType);

            base.Configure(builder);
        }
    }
}
