/*
 * Configures how Entity Framework Core stores StickerRecord in a table named after the class and
 * keyed on Id. It caps the length of the text columns and keeps AlignmentType out of the table,
 * then applies the base configuration.
 */
using MelveVo.Plugin.Misc.Stickers.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.Stickers.Data
{
    public class StickerRecordMap : NopEntityTypeConfiguration<StickerRecord>
    {
        #region Methods

        /// <summary>
        /// Configures the database mapping context
        /// </summary>
        /// <param name="builder">Builder</param>
        public override void Configure(EntityTypeBuilder<StickerRecord> builder)
        {
            builder.ToTable(nameof(StickerRecord));
            builder.HasKey(stick => stick.Id);

            // SystemName gets a 200-character limit, below the 400 given to the name, meta, style
            // and text fields.
            builder.Property(stick => stick.SystemName).HasMaxLength(200);

            builder.Property(stick => stick.Name).HasMaxLength(400);

            builder.Property(stick => stick.MetaKeywords).HasMaxLength(400);

            builder.Property(stick => stick.MetaTitle).HasMaxLength(400);

            builder.Property(stick => stick.BigPictureCssStyle).HasMaxLength(400);

            builder.Property(stick => stick.SmallPictureCssStyle).HasMaxLength(400);

            // CSS class names are capped at 100 characters, shorter than the 400 allowed for
            // inline style strings.
            builder.Property(stick => stick.BigPictureCssClass).HasMaxLength(100);

            builder.Property(stick => stick.SmallPictureCssClass).HasMaxLength(100);

            builder.Property(stick => stick.TextCssStyle).HasMaxLength(400);

            builder.Property(stick => stick.TextMessage).HasMaxLength(400);

            builder.Property(stick => stick.TextCssClass).HasMaxLength(100);

            // AlignmentType has no column, so it is never saved or loaded, and its value exists
            // only in memory.
            builder.Ignore(stick => stick.AlignmentType);

            base.Configure(builder);
        }

        #endregion
    }
}
