/*
 * Maps the link between request types and categories to the RequestTypeCategory table, keyed by
 * its own Id rather than by the pair.
 */
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.CustomerRequests.Data
{
    public class RequestTypeCategoryMap : NopEntityTypeConfiguration<RequestTypeCategory>
    {
        public override void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<RequestTypeCategory> builder)
        {
            builder.ToTable(nameof(RequestTypeCategory));
            builder.HasKey(item => item.Id);


            builder.Property(item => item.RequestTypeId);
            // Only RequestTypeId gets a relationship below; CategoryId stays a plain column with
            // no foreign key set up here.
            builder.Property(item => item.CategoryId);

            builder.HasOne(item => item.RequestType)
                .WithMany(p => p.RequestTypeCategories)
                .HasForeignKey(item => item.RequestTypeId).IsRequired();

            // The base class configuration runs after this file's settings.
            base.Configure(builder);
        }
    }
}
