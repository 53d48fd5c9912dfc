/*
 * Maps the customer request entity to a table named after it, keyed by Id, caps its contact field
 * lengths and keeps the status property out of the schema.
 */
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.CustomerRequests.Data
{
    public class CustomerRequestMap : NopEntityTypeConfiguration<CustomerRequest>
    {
        #region Methods

        public override void Configure(EntityTypeBuilder<CustomerRequest> builder)
        {
            builder.ToTable(nameof(CustomerRequest));
            builder.HasKey(request => request.Id);

            // 39 characters fits the longest text form of an IPv6 address.
            builder.Property(request => request.CustomerIp).HasMaxLength(39);
            builder.Property(request => request.CustomerEmail).HasMaxLength(100);
            builder.Property(request => request.CustomerPhone).HasMaxLength(100);
            builder.Property(request => request.CustomerName).HasMaxLength(100);

            // Not mapped to a column, so its value is neither saved nor loaded.
            builder.Ignore(request => request.RequestStatus);
            
            base.Configure(builder);
        }
        #endregion
    }
}
