/*
 * Maps attribute values to the RequestTypeAttributeValue table, each with a required name of at
 * most 400 characters and a required parent attribute whose RequestTypeAttributeValues collection
 * lists it.
 */
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.CustomerRequests.Data
{
    public class RequestTypeAttributeValueMap : NopEntityTypeConfiguration<RequestTypeAttributeValue>
    {
        public override void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<RequestTypeAttributeValue> builder)
        {
            builder.ToTable(nameof(RequestTypeAttributeValue));
            builder.HasKey(item => item.Id);

            builder.Property(item => item.Name).IsRequired().HasMaxLength(400);

            // There is no IsRequired here, so ColorSquaresRgb may be null, but a stored value is
            // capped at 100 characters.
            builder.Property(item => item.ColorSquaresRgb).HasMaxLength(100);

            builder.HasOne(item => item.RequestTypeAttribute)
                .WithMany(p => p.RequestTypeAttributeValues)
                .HasForeignKey(item => item.RequestTypeAttributeId).IsRequired();

            base.Configure(builder);
        }
    }
}
