/*
 * Maps queued messages to a table named after the class in the plugin context's default schema,
 * keyed by Id, with a required Email of at most 255 characters.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Data
{
    public class MessageQueueMap: NopEntityTypeConfiguration<MessageQueue>
    {
        /// <summary>
        /// Configures the entity
        /// </summary>
        /// <param name="builder">The builder to be used to configure the entity</param>

        public override void Configure(EntityTypeBuilder<MessageQueue> builder)
        {
            builder.ToTable(nameof(MessageQueue), SmartCampaignObjectContext.DEFAULT_SCHEMA);
            builder.HasKey(o => o.Id);

            builder.Property(t => t.Email).IsRequired().HasMaxLength(255);

            // Each queued message must point to one campaign through SmartCampaignId, and the
            // campaign reaches its queued messages through SmartCampaignMessageQueues.
            builder.HasOne(t => t.SmartCampaign)
                .WithMany(pt => pt.SmartCampaignMessageQueues)
                .HasForeignKey(t => t.SmartCampaignId).IsRequired();

            base.Configure(builder);
        }
    }
}
