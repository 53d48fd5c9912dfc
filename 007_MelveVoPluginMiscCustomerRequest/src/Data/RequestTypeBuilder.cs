/*
 * Defines the RequestType table's columns for the plugin's schema migration. Name is a required
 * string of up to 100 characters, and the other display and caption fields are optional strings.
 */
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
            
            // Only Name is NotNullable, so a row needs nothing but a name. PageTitle allows 400
            // characters, and every other column allows 100.
            table
                .WithColumn(nameof(RequestType.Name)).AsString(100).NotNullable()
                .WithColumn(nameof(RequestType.Widget)).AsString(100).Nullable()
                .WithColumn(nameof(RequestType.CssClass)).AsString(100).Nullable()
                .WithColumn(nameof(RequestType.ButtonCaption)).AsString(100).Nullable()
                .WithColumn(nameof(RequestType.PageTitle)).AsString(400).Nullable()
                .WithColumn(nameof(RequestType.ButtonSendCaption)).AsString(100).Nullable();
        }

        #endregion;
    }
}
