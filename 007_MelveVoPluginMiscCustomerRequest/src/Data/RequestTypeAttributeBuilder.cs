using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using System.Data;

namespace MelveVo.Plugin.Misc.CustomerRequests.Data
{
    /// <summary>
    /// Represents a request type attribute entity builder
    /// </summary>
    public class RequestTypeAttributeBuilder : NopEntityBuilder<RequestTypeAttribute>
    {
        /// <summary>
        /// Apply entity configuration
        /// </summary>
        /// <param name="table">Create table expression builder</param>
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            table
                .WithColumn(nameof(RequestTypeAttribute.RequestTypeId)).AsInt32().ForeignKey<RequestType>(onDelete: Rule.Cascade)
                .WithColumn(nameof(RequestTypeAttribute.Name)).AsString(400).NotNullable();
        }
    }
}
