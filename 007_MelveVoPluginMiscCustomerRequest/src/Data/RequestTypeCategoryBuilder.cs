/*
 * Maps the table that links request types to category ids, one row per pairing, for the plugin's
 * schema migration.
 */
using System.Data;
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using MelveVo.Plugin.Misc.CustomerRequests.Domain;

namespace MelveVo.Plugin.Misc.CustomerRequests.Data
{
    public class RequestTypeCategoryBuilder : NopEntityBuilder<RequestTypeCategory>
    {
        #region Methods

        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            // Cascade delete removes these links when their RequestType row is deleted. CategoryId
            // is indexed for lookups by category but has no foreign key here.
            table
                .WithColumn(nameof(RequestTypeCategory.RequestTypeId)).AsInt32().ForeignKey<RequestType>(onDelete: Rule.Cascade)
                .WithColumn(nameof(RequestTypeCategory.CategoryId)).AsInt32().Indexed();
        }

        #endregion;
    }
}
