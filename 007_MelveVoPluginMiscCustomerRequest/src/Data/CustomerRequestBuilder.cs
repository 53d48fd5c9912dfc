/*
 * Sets the column types used when the CustomerRequest table is created; only the four customer
 * contact columns are given explicit lengths and nullability here.
 */
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.CustomerRequests.Data
{
    public class CustomerRequestBuilder : NopEntityBuilder<CustomerRequest>
    {

        #region Methods

        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            // 39 characters fits the longest text form of an IPv6 address; name, phone and email
            // are capped at 100 characters, and all four may be null.
            table
                .WithColumn(nameof(CustomerRequest.CustomerIp)).AsString(39).Nullable()
                .WithColumn(nameof(CustomerRequest.CustomerName)).AsString(100).Nullable()
                .WithColumn(nameof(CustomerRequest.CustomerPhone)).AsString(100).Nullable()
                .WithColumn(nameof(CustomerRequest.CustomerEmail)).AsString(100).Nullable();
        }

        #endregion
    }
}
