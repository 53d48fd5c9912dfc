/*
 * Builds the database schema for the sticker plugin. The installation migration first drops any
 * sticker tables left behind, then creates the sticker table and its four mapping tables. The
 * update migrations add newer columns to the sticker table, each only if it is missing, so running
 * one again changes nothing. Every table name comes from NameCompatibilityManager, so the names in
 * BaseNameCompatibility apply (StickerRecord maps to FXNStickers).
 */
using FluentMigrator;
using Nop.Data.Extensions;
using Nop.Data.Mapping;
using Nop.Data.Migrations;
using MelveVo.Plugin.Misc.StickerManager.Domain;

namespace MelveVo.Plugin.Misc.StickerManager.Data
{
    [NopMigration("2020/08/04 13:41:23:6451431", "MelveVo.Stickers base schema", MigrationProcessType.Installation)]
    public class SchemaMigration : Migration
    {
        public override void Up()
        {
            // Dropping leftovers first lets the Create calls below succeed on a database that
            // still holds tables from an earlier install.
            DeleteTables();

            Create.TableFor<StickerRecord>();
            Create.TableFor<StickerProduct>();
            Create.TableFor<StickerCategory>();
            Create.TableFor<StickerManufacturer>();
            Create.TableFor<StickerCondition>();
        }

        public override void Down()
        {
            DeleteTables();
        }

        private void DeleteTables()
        {
            // The condition and category tables hold foreign keys to the sticker table, so the
            // mapping tables are dropped first and StickerRecord last. Each drop is skipped when
            // its table is absent.
            foreach (var type in new[] { typeof(StickerCondition), typeof(StickerManufacturer), typeof(StickerCategory), typeof(StickerProduct), typeof(StickerRecord) })
                if (Schema.Table(NameCompatibilityManager.GetTableName(type)).Exists())
                    Delete.Table(NameCompatibilityManager.GetTableName(type));
        }
    }

    [NopMigration("2021/06/21 16:32:23:1459437", "MelveVo.StickerManager 300 schema", MigrationProcessType.Update)]
    public class SchemaMigration300 : Migration
    {
        /// <summary>
        /// Resolved on every access through the name mapping, so the columns are added to the
        /// renamed sticker table.
        /// </summary>
        private static string StickerRecordTable => NameCompatibilityManager.GetTableName(typeof(StickerRecord));

        public override void Up()
        {
            // Checking for the column before adding it keeps the step harmless on databases that
            // already have it. Rows already in the table receive the column's default value.
            if (!Schema.Table(StickerRecordTable).Column(nameof(StickerRecord.IncludeInTopMenu)).Exists())
                Alter.Table(StickerRecordTable).AddColumn(nameof(StickerRecord.IncludeInTopMenu)).AsBoolean().WithDefaultValue(true);
            if (!Schema.Table(StickerRecordTable).Column(nameof(StickerRecord.LastSticker)).Exists())
                Alter.Table(StickerRecordTable).AddColumn(nameof(StickerRecord.LastSticker)).AsBoolean().WithDefaultValue(true);
            if (!Schema.Table(StickerRecordTable).Column(nameof(StickerRecord.Deleted)).Exists())
                Alter.Table(StickerRecordTable).AddColumn(nameof(StickerRecord.Deleted)).AsBoolean().WithDefaultValue(true);
            if (!Schema.Table(StickerRecordTable).Column(nameof(StickerRecord.Published)).Exists())
                Alter.Table(StickerRecordTable).AddColumn(nameof(StickerRecord.Published)).AsBoolean().WithDefaultValue(true);
        }

        /// <summary>
        /// Empty, so a rollback keeps the added columns.
        /// </summary>
        public override void Down()
        {
        }
    }

    [NopMigration("2022/11/10 16:27:19:9459137", "MelveVo.StickerManager 302 schema", MigrationProcessType.Update)]
    public class SchemaMigration302 : Migration
    {
        private static string StickerRecordTable => NameCompatibilityManager.GetTableName(typeof(StickerRecord));

        public override void Up()
        {
            if (!Schema.Table(StickerRecordTable).Column(nameof(StickerRecord.SubjectToAcl)).Exists())
                Alter.Table(StickerRecordTable).AddColumn(nameof(StickerRecord.SubjectToAcl)).AsBoolean().WithDefaultValue(false);
            // Added under a literal name rather than a property name, as a nullable string of up
            // to 100 characters.
            if (!Schema.Table(StickerRecordTable).Column("PublicContent").Exists())
                Alter.Table(StickerRecordTable).AddColumn("PublicContent").AsString(100).Nullable();
            if (!Schema.Table(StickerRecordTable).Column(nameof(StickerRecord.FontSize)).Exists())
                Alter.Table(StickerRecordTable).AddColumn(nameof(StickerRecord.FontSize)).AsInt32().WithDefaultValue(0);
        }

        public override void Down()
        {
        }
    }
}
