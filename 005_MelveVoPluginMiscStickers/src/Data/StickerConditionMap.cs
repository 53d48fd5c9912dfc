/*
 * Configures how Entity Framework Core stores StickerCondition rows for a sticker. The table and
 * schema names come from Constans, Id is the key, and each row must point to a StickerRecord
 * through StickerId.
 */
using MelveVo.Plugin.Misc.Stickers.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.Stickers.Data
{
    public partial class StickerConditionMap : NopEntityTypeConfiguration<StickerCondition>
    {
        public override void Configure(EntityTypeBuilder<StickerCondition> builder)
        {
            builder.ToTable(Constans.DbConditionTableName, Constans.SchemaName);
            builder.HasKey(stickerCondition => stickerCondition.Id);
            builder.Property(stickerCondition => stickerCondition.StickerId);
            // Caps the ConditionValue column at 1000 characters.
            builder.Property(stickerCondition => stickerCondition.ConditionValue).HasMaxLength(1000);

            // ConditionType and ConditionOperator get no columns, so values held only in them are
            // neither saved nor loaded.
            builder.Ignore(stickerCondition => stickerCondition.ConditionType);
            builder.Ignore(stickerCondition => stickerCondition.ConditionOperator);

            builder.HasOne(stickerCondition => stickerCondition.Sticker)
                .WithMany(sticker => sticker.StickerConditionRecords).HasForeignKey(stickerCondition => stickerCondition.StickerId)
                .IsRequired();

            base.Configure(builder);
        }
    }
}
