using FluentMigrator;
using Nop.Data.Extensions;
using Nop.Data.Migrations;
using System.Reflection.Emit;
using MelveVo.Plugin.Misc.CustomerRequests.Domain;

namespace MelveVo.Plugin.Misc.CustomerRequests.Data
{
    [NopMigration("2020/09/15 17:04:23:6451431", "MelveVo.CustomerRequests base schema", MigrationProcessType.Installation)]
    public class SchemaMigration : Migration
    {
        public override void Up()
        {
            DeleteExistingTables();

            Create.TableFor<RequestType>();
            Create.TableFor<RequestTypeProduct>();
            Create.TableFor<RequestTypeCategory>();
            Create.TableFor<RequestTypeManufacturer>();
            Create.TableFor<RequestTypeCondition>();
            Create.TableFor<RequestTypeAttribute>();
            Create.TableFor<RequestTypeAttributeValue>();
            Create.TableFor<CustomerRequest>();
        }

        public override void Down()
        {
            DeleteExistingTables();
        }

        /// <summary>
        /// Delete tables (if they exist)
        /// </summary>
        private void DeleteExistingTables()
        {
            if (Schema.Table(nameof(RequestTypeProduct)).Column(nameof(RequestType.Name)).Exists())
                Delete.Table(nameof(RequestTypeProduct));

            if (Schema.Table(nameof(RequestTypeCategory)).Column(nameof(RequestType.Name)).Exists())
                Delete.Table(nameof(RequestTypeCategory));

            if (Schema.Table(nameof(RequestTypeManufacturer)).Column(nameof(RequestType.Name)).Exists())
                Delete.Table(nameof(RequestTypeManufacturer));

            if (Schema.Table(nameof(RequestTypeCondition)).Column(nameof(RequestType.Name)).Exists())
                Delete.Table(nameof(RequestTypeCondition));

            if (Schema.Table(nameof(RequestTypeAttribute)).Column(nameof(RequestType.Name)).Exists())
                Delete.Table(nameof(RequestTypeAttribute));

            if (Schema.Table(nameof(RequestTypeAttributeValue)).Column(nameof(RequestType.Name)).Exists())
                Delete.Table(nameof(RequestTypeAttributeValue));

            if (Schema.Table(nameof(CustomerRequest)).Column(nameof(RequestType.Name)).Exists())
                Delete.Table(nameof(CustomerRequest));

            if (Schema.Table(nameof(RequestType)).Column(nameof(RequestType.Name)).Exists())
                Delete.Table(nameof(RequestType));
        }
    }
}
