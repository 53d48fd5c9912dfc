/*
 * Maps request type attributes to the RequestTypeAttribute table with Entity Framework Core,
 * requiring a name of at most 400 characters and a parent request type.
 */
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.CustomerRequests.Data
{
    public class RequestTypeAttributeMap : NopEntityTypeConfiguration<RequestTypeAttribute>
    {
        public override void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<RequestTypeAttribute> builder)
        {
            builder.ToTable(nameof(RequestTypeAttribute));
            builder.HasKey(item => item.Id);

            builder.Property(item => item.Name).IsRequired().HasMaxLength(400);

            // AttributeControlType gets no column, so any value set on it is not saved.
            builder.Ignore(item => item.AttributeControlType);

            // An attribute cannot be saved without a RequestTypeId, and its request type lists it
            // in RequestTypeAttributes.
            builder.HasOne(item => item.RequestType)
                .WithMany(p => p.RequestTypeAttributes)
                .HasForeignKey(item => item.RequestTypeId).IsRequired();

            base.Configure(builder);
        }
    }
}
