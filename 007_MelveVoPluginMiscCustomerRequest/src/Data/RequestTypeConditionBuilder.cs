/*
 * Maps the table that holds condition values attached to a request type, for the plugin's schema
 * migration.
 */
using System.Data;
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using MelveVo.Plugin.Misc.CustomerRequests.Domain;

namespace MelveVo.Plugin.Misc.CustomerRequests.Data
{
    public class RequestTypeConditionBuilder : NopEntityBuilder<RequestTypeCondition>
    {
        #region Methods

        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            // Rows are deleted with their RequestType through the cascade rule. ConditionValue is
            // optional text of up to 1000 characters.
            table
                .WithColumn(nameof(RequestTypeCondition.RequestTypeId)).AsInt32().ForeignKey<RequestType>(onDelete: Rule.Cascade)
                .WithColumn(nameof(RequestTypeCondition.ConditionValue)).AsString(1000).Nullable();
        }

        #endregion;
    }
}
