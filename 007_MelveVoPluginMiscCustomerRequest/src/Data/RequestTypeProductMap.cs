/*
 * Maps RequestTypeProduct rows to their own table, linking each row to one request type and to one
 * product id.
 */
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using Nop.Data.Mapping;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MelveVo.Plugin.Misc.CustomerRequests.Data
{
    /// <summary>
    /// Represents a request type product mapping configuration
    /// </summary>
    public class RequestTypeProductMap : NopEntityTypeConfiguration<RequestTypeProduct>
    {
        public override void Configure(EntityTypeBuilder<RequestTypeProduct> builder)
        {
            builder.ToTable(nameof(RequestTypeProduct));
            builder.HasKey(record => record.Id);

            builder.Property(record => record.RequestTypeId);

            builder.Property(record => record.ProductId);

            // Each row must point to a request type, and the request type reaches its rows through
            // RequestTypeProducts.
            builder.HasOne(record => record.RequestType)
                .WithMany(requestType => requestType.RequestTypeProducts)
                .HasForeignKey(record => record.RequestTypeId)
                .IsRequired();

            // The base configuration runs last, after this mapping is set.
            base.Configure(builder);
        }
    }
}
