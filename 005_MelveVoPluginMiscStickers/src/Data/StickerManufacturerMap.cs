/*
 * Configures how Entity Framework Core stores StickerManufacturer rows, each tying a sticker to a
 * ManufacturerId, in a table named by Constans within the plugin schema.
 */
using MelveVo.Plugin.Misc.Stickers.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.Stickers.Data
{
    public partial class StickerManufacturerMap : NopEntityTypeConfiguration<StickerManufacturer>
    {
        public override void Configure(EntityTypeBuilder<StickerManufacturer> builder)
        {
            builder.ToTable(Constans.DbManufacturerTableName, Constans.SchemaName);
            builder.HasKey(stickerManufacturer => stickerManufacturer.Id);
            builder.Property(stickerManufacturer => stickerManufacturer.StickerId);
            builder.Property(stickerManufacturer => stickerManufacturer.ManufacturerId);

            // Because the link is required, every row needs a valid StickerId and shows up in that
            // sticker's StickerManufacturerRecords collection.
            builder.HasOne(stickerManufacturer => stickerManufacturer.Sticker)
                .WithMany(sticker => sticker.StickerManufacturerRecords).HasForeignKey(stickerManufacturer => stickerManufacturer.StickerId)
                .IsRequired();

            // The base configuration runs after the plugin's own settings.
            base.Configure(builder);
        }
    }
}
