using FluentMigrator.Builders.Create.Table;
using Nop.Data.Mapping.Builders;
using MelveVo.Plugin.Misc.StickerManager.Domain;

namespace MelveVo.Plugin.Misc.StickerManager.Data;

/// <summary>
/// Represents a mapping configuration for a sticker record entity
/// </summary>
public class StickerRecordBuilder : NopEntityBuilder<StickerRecord>
{
    #region Methods

    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table
            .WithColumn(nameof(StickerRecord.Name)).AsString(200).NotNullable()
            .WithColumn(nameof(StickerRecord.Stores)).AsString(400).Nullable()
            .WithColumn(nameof(StickerRecord.Manufacturers)).AsString(400).Nullable()
            .WithColumn(nameof(StickerRecord.Categories)).AsString(400).Nullable()
            .WithColumn(nameof(StickerRecord.Products)).AsString(400).Nullable()
            .WithColumn(nameof(StickerRecord.CustomerRoles)).AsString(400).Nullable()
            .WithColumn(nameof(StickerRecord.Languages)).AsString(100).Nullable()
            .WithColumn(nameof(StickerRecord.BigPictureHeight)).AsString(100).Nullable()
            .WithColumn(nameof(StickerRecord.BigPictureWidth)).AsString(100).Nullable()
            .WithColumn(nameof(StickerRecord.SmallPictureWidth)).AsString(400).Nullable()
            .WithColumn(nameof(StickerRecord.SmallPictureHeight)).AsString(100).Nullable()
            .WithColumn(nameof(StickerRecord.JavaScriptCode)).AsString(100).Nullable();
    }

    #endregion
}
