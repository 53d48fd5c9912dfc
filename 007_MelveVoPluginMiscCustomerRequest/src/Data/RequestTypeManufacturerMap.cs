/*
 * Entity Framework Core mapping for RequestTypeManufacturer, a table named after the class in
 * which each row pairs one RequestType with a ManufacturerId.
 */
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using Nop.Data.Mapping;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MelveVo.Plugin.Misc.CustomerRequests.Data
{
    public class RequestTypeManufacturerMap : NopEntityTypeConfiguration<RequestTypeManufacturer>
    {
        public override void Configure(EntityTypeBuilder<RequestTypeManufacturer> builder)
        {
            builder.ToTable(nameof(RequestTypeManufacturer));
            builder.HasKey(pt => pt.Id);
            builder.Property(pt => pt.RequestTypeId);
            // This mapping sets up no relationship for ManufacturerId, so it is mapped as a plain
            // column.
            builder.Property(pt => pt.ManufacturerId);
            // Required: each row must reference a RequestType, which lists these rows in
            // RequestTypeManufacturers.
            builder.HasOne(pvam => pvam.RequestType).WithMany(pt => pt.RequestTypeManufacturers).HasForeignKey(pvam => pvam.RequestTypeId).IsRequired();
            base.Configure(builder);
        }
    }
}
