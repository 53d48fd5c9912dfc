/*
 * Entity Framework Core mapping for RequestType, stored in a table named after the class and keyed
 * by Id, with length limits on its text columns.
 */
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using Nop.Data.Mapping;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MelveVo.Plugin.Misc.CustomerRequests.Data
{
    public class RequestTypeMap : NopEntityTypeConfiguration<RequestType>
    {
        public override void Configure(EntityTypeBuilder<RequestType> builder)
        {
            builder.ToTable(nameof(RequestType));
            builder.HasKey(s => s.Id);
            // Widget, CssClass, Name and both button captions are capped at 100 characters, and
            // PageTitle at 400.
            builder.Property(s => s.Widget).HasMaxLength(100);
            builder.Property(s => s.CssClass).HasMaxLength(100);
            builder.Property(s => s.Name).HasMaxLength(100);
            builder.Property(s => s.ButtonCaption).HasMaxLength(100);
            builder.Property(s => s.PageTitle).HasMaxLength(400);
            builder.Property(s => s.ButtonSendCaption).HasMaxLength(100);
            // The base configuration runs after the settings above.
            base.Configure(builder);
        }
    }
}
