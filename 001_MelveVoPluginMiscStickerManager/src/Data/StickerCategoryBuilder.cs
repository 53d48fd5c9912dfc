/*
 * Sets the column mapping for the table that links stickers to categories, for use when the
 * installation migration creates it.
 */
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using MelveVo.Plugin.Misc.StickerManager.Domain;

namespace MelveVo.Plugin.Misc.StickerManager.Data
{
    public class StickerCategoryBuilder : NopEntityBuilder<StickerCategory>
    {
        #region Methods

        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            // Cascade delete removes a sticker's category links together with the sticker. The
            // index speeds up finding stickers by category.
            table
                .WithColumn(nameof(StickerCategory.StickerId))
                .AsInt32().ForeignKey<StickerRecord>(onDelete: System.Data.Rule.Cascade)
                .WithColumn(nameof(StickerCategory.CategoryId))
                .AsInt32().Indexed("IX_StickerCategory_CategoryId");
        }

        #endregion
    }
}
