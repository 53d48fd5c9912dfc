using FluentMigrator.Builders.Create.Table;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using MelveVo.Plugin.Misc.StickerManager.Domain;

namespace MelveVo.Plugin.Misc.StickerManager.Data;

/// <summary>
/// Represents a mapping configuration for a sticker manufacturer entity
/// </summary>
public class StickerManufacturerBuilder : NopEntityBuilder<StickerManufacturer>
{
    #region Methods

    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table
            .WithColumn(nameof(StickerManufacturer.StickerId)).AsInt32().ForeignKey<StickerRecord>(onDelete: System.Data.Rule.Cascade)
            .WithColumn(nameof(StickerManufacturer.ManufacturerId)).AsInt32().Indexed();
    }

    #endregion
}
