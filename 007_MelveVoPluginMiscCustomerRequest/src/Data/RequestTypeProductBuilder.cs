/*
 * Maps the table that links request types to product ids, one row per pairing, for the plugin's
 * schema migration.
 */
using System.Data;
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using MelveVo.Plugin.Misc.CustomerRequests.Domain;

namespace MelveVo.Plugin.Misc.CustomerRequests.Data
{
    public class RequestTypeProductBuilder : NopEntityBuilder<RequestTypeProduct>
    {
        #region Methods

        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            // Links vanish with their RequestType through the cascade rule. ProductId is indexed
            // for lookups by product but has no foreign key here.
            table
                .WithColumn(nameof(RequestTypeProduct.RequestTypeId)).AsInt32().ForeignKey<RequestType>(onDelete: Rule.Cascade)
                .WithColumn(nameof(RequestTypeProduct.ProductId)).AsInt32().Indexed();
        }

        #endregion;
    }
}
