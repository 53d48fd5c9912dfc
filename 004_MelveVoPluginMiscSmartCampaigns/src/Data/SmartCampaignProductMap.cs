/*
 * Maps SmartCampaignProduct to its own table through Entity Framework Core and ties each row to
 * one SmartCampaign.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using Nop.Data.Mapping;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Data
{
    public class SmartCampaignProductMap : NopEntityTypeConfiguration<SmartCampaignProduct>
    {
        public override void Configure(EntityTypeBuilder<SmartCampaignProduct> builder)
        {
            builder.ToTable(nameof(SmartCampaignProduct));
            builder.HasKey(bcp => bcp.Id);

            builder.Property(bcp => bcp.SmartCampaignId);
            builder.Property(bcp => bcp.ProductId);

            // IsRequired makes SmartCampaignId a mandatory foreign key, so every product row must
            // point at an existing campaign, which reaches its rows through SmartCampaignProducts.
            builder.HasOne(bcp => bcp.SmartCampaign)
                .WithMany(bc => bc.SmartCampaignProducts)
                .HasForeignKey(bcp => bcp.SmartCampaignId)
                .IsRequired();

            base.Configure(builder);
        }
    }
}
