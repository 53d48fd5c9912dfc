using FluentMigrator.Builders.Create.Table;
using Nop.Data.Mapping.Builders;
using MelveVo.Plugin.Misc.CustomerRequests.Domain;

namespace MelveVo.Plugin.Misc.CustomerRequests.Data
{
    public class RequestTypeBuilder : NopEntityBuilder<RequestType>
    {
        #region Methods

        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            
            table
                .WithColumn(nameof(RequestType.Name)).AsString(100).NotNullable()
                .WithColumn(nameof(RequestType.EmailFromAddress)).AsString(400).Nullable()
                .WithColumn(nameof(RequestType.EmailToAddress)).AsString(400).Nullable()
                .WithColumn(nameof(RequestType.TextPreDisplayCustomer)).AsString(100).Nullable()
                .WithColumn(nameof(RequestType.TextPostDisplayCustomer)).AsString(100).Nullable()
                .WithColumn(nameof(RequestType.TextPreDisplayAdmin)).AsString(100).Nullable()
                .WithColumn(nameof(RequestType.TextPostDisplayAdmin)).AsString(100).Nullable();
        }

        #endregion;
    }
}
