/*
 * Defines the table for attribute values, tying each row to its parent RequestTypeAttribute so
 * that the values share the attribute's lifetime.
 */
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using System.Data;

namespace MelveVo.Plugin.Misc.CustomerRequests.Data
{
    /// <summary>
    /// Represents a RequestType attribute value entity builder
    /// </summary>
    public class RequestTypeAttributeValueBuilder : NopEntityBuilder<RequestTypeAttributeValue>
    {
        /// <summary>
        /// Apply entity configuration
        /// </summary>
        /// <param name="table">Create table expression builder</param>
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            // Cascade delete removes an attribute's values along with the attribute. The attribute
            // in turn cascades from RequestType, so deleting a request type clears both levels.
            // Name is required; the colour string is optional.
            table
                .WithColumn(nameof(RequestTypeAttributeValue.RequestTypeAttributeId)).AsInt32().ForeignKey<RequestTypeAttribute>(onDelete: Rule.Cascade)
                .WithColumn(nameof(RequestTypeAttributeValue.Name)).AsString(400).NotNullable()
                .WithColumn(nameof(RequestTypeAttributeValue.ColorSquaresRgb)).AsString(100).Nullable();
        }
    }
}
