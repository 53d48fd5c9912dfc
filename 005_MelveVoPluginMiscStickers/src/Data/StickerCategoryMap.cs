/*
 * Configures how Entity Framework Core stores StickerCategory rows: a table in the plugin schema,
 * keyed by Id, with each row tying one sticker to a CategoryId through a required link to
 * StickerRecord's category collection.
 */
using MelveVo.Plugin.Misc.Stickers.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.Stickers.Data
{
    public partial class StickerCategoryMap : NopEntityTypeConfiguration<StickerCategory>
    {
        public override void Configure(EntityTypeBuilder<StickerCategory> builder)
        {
            builder.ToTable(Constans.DbCategoryTableName, Constans.SchemaName);
            builder.HasKey(stickerCategory => stickerCategory.Id);
            builder.Property(stickerCategory => stickerCategory.StickerId);
            // CategoryId is a plain column, and no relationship to a category entity is configured
            // here.
            builder.Property(stickerCategory => stickerCategory.CategoryId);

            builder.HasOne(stickerCategory => stickerCategory.Sticker)
                .WithMany(sticker => sticker.StickerCategoryRecords).HasForeignKey(stickerCategory => stickerCategory.StickerId)
                .IsRequired();

            base.Configure(builder);
        }
    }
}
