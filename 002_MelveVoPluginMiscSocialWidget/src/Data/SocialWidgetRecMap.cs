/*
 * Maps the social widget record to its own table, keyed by Id, and limits the zone and view-file
 * columns to 400 characters. base.Configure runs last, so anything the base configuration adds
 * comes on top of these settings.
 */
using MelveVo.Plugin.Misc.SocialWidget.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.SocialWidget.Data
{
    public class SocialWidgetRecMap : NopEntityTypeConfiguration<SocialWidgetRec>
    {
        /// <summary>
        /// Configures the database mapping context
        /// </summary>
        /// <param name="builder">Builder</param>
        public override void Configure(EntityTypeBuilder<SocialWidgetRec> builder)
        {
            builder.ToTable("MelveVo_SocialWidget_Rec");
            builder.HasKey(rec => rec.Id);

            builder.Property(rec => rec.Widget).HasMaxLength(400);

            builder.Property(rec => rec.WidgetFile).HasMaxLength(400);

            base.Configure(builder);
        }
    }
}
