/*
 * Describes the message-queue table columns that nopCommerce uses when it creates the table for
 * the MessageQueue entity. The campaign id column gets a foreign key to the campaign table.
 */
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using Nop.Data.Mapping.Builders;
using static Nop.Data.Extensions.FluentMigratorExtensions;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Data
{
    /// <summary>
    /// Represents a message queue entity builder
    /// </summary>
    public class MessageQueueBuilder : NopEntityBuilder<MessageQueue>
    {
        #region Methods

        /// <summary>
        /// Apply entity configuration
        /// </summary>
        /// <param name="table">Create table expression builder</param>
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            // Only four columns are configured here, and the base builder maps the other
            // properties, such as OrderId and CreatedOnUtc, by default. SchemaMigration's drop
            // check relies on OrderId being there. MessageId is nullable, and it forms the unique
            // IX_FnSmartEmail index together with Email.
            table
                .WithColumn(nameof(MessageQueue.Email)).AsString(255).NotNullable()
                .WithColumn(nameof(MessageQueue.StoreId)).AsInt32().NotNullable()
                .WithColumn(nameof(MessageQueue.MessageId)).AsInt32()
                .WithColumn(nameof(MessageQueue.SmartCampaignId)).AsInt32()
                .ForeignKey<SmartCampaign>();
        }

        #endregion
    }
}
