/*
 * Configures how Entity Framework Core stores StickerProduct rows, each holding a StickerId and a
 * ProductId, in a table named after the class and keyed on Id.
 */
using MelveVo.Plugin.Misc.Stickers.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.Stickers.Data
{
    public class StickerProductMap : NopEntityTypeConfiguration<StickerProduct>
    {
        #region Methods

        /// <summary>
        /// Configures the database mapping context
        /// </summary>
        /// <param name="builder">Builder</param>
        public override void Configure(EntityTypeBuilder<StickerProduct> builder)
        {
            builder.ToTable(nameof(StickerProduct));
            builder.HasKey(stick => stick.Id);

            builder.Property(stick => stick.StickerId);

            builder.Property(stick => stick.ProductId);

            // Each row must belong to one sticker: IsRequired makes the StickerId foreign key
            // non-nullable, and the sticker reaches its rows through StickerProductRecords.
            builder.HasOne(stick => stick.Sticker)
                .WithMany(sticker => sticker.StickerProductRecords)
                .HasForeignKey(stick => stick.StickerId)
                .IsRequired();

            base.Configure(builder);
        }

        #endregion
    }
}
