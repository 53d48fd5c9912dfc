/*
 * Entity Framework Core mapping for RequestTypeCondition, stored in a table named after the class
 * and keyed by Id, with each condition belonging to one RequestType.
 */
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using Nop.Data.Mapping;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MelveVo.Plugin.Misc.CustomerRequests.Data
{
    public class RequestTypeConditionMap : NopEntityTypeConfiguration<RequestTypeCondition>
    {
        public override void Configure(EntityTypeBuilder<RequestTypeCondition> builder)
        {
            builder.ToTable(nameof(RequestTypeCondition));
            builder.HasKey(s => s.Id);
            builder.Property(s => s.RequestTypeId);
            builder.Property(s => s.ConditionValue).HasMaxLength(1000);
            // Required foreign key: each condition row must reference a RequestType, whose
            // RequestTypeConditionRecords collection is the other side of the link.
            builder.HasOne(s => s.RequestType).WithMany(f => f.RequestTypeConditionRecords).HasForeignKey(f => f.RequestTypeId).IsRequired();
            // ConditionType and ConditionOperator get no columns, so values set on them are not
            // saved or loaded.
            builder.Ignore(s => s.ConditionType);
            builder.Ignore(s => s.ConditionOperator);
            base.Configure(builder);
        }
    }
}
