/*
 * Sets the column mapping for the sticker condition table, which the installation migration
 * creates through this builder.
 */
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using MelveVo.Plugin.Misc.StickerManager.Domain;

namespace MelveVo.Plugin.Misc.StickerManager.Data
{
    public class StickerConditionBuilder : NopEntityBuilder<StickerCondition>
    {
        #region Methods

        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            // Deleting a sticker also deletes its conditions. The condition value is optional text
            // of up to 1000 characters.
            table
                .WithColumn(nameof(StickerCondition.StickerId))
                .AsInt32().ForeignKey<StickerRecord>(onDelete: System.Data.Rule.Cascade)
                .WithColumn(nameof(StickerCondition.ConditionValue))
                .AsString(1000).Nullable();
        }

        #endregion
    }
}
