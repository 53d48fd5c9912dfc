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
            .WithColumn(nameof(StickerRecord.Name)).AsString(200).Nullable();
    }

    #endregion
}
