/*
 * Maps the table that links request types to manufacturer ids, one row per pairing, for the
 * plugin's schema migration.
 */
using System.Data;
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using MelveVo.Plugin.Misc.CustomerRequests.Domain;

namespace MelveVo.Plugin.Misc.CustomerRequests.Data
{
    public class RequestTypeManufacturerBuilder : NopEntityBuilder<RequestTypeManufacturer>
    {
        #region Methods

        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            // Cascade delete drops these links along with their RequestType row. ManufacturerId is
            // indexed for lookups by manufacturer but has no foreign key here.
            table
                .WithColumn(nameof(RequestTypeManufacturer.RequestTypeId)).AsInt32().ForeignKey<RequestType>(onDelete: Rule.Cascade)
                .WithColumn(nameof(RequestTypeManufacturer.ManufacturerId)).AsInt32().Indexed();
        }

        #endregion;
    }
}
