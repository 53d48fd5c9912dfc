/*
 * Maps each of the plugin's seven entity types to a table name with an "Fn" prefix, through
 * nopCommerce's INameCompatibility. SchemaMigration resolves table names for its drop checks with
 * NameCompatibilityManager.GetTableName. No column names are remapped.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using Nop.Data.Mapping;
using System;
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Data
{
    /// <summary>
    /// Both properties build a new dictionary on every read, so a caller that changes a returned
    /// dictionary does not change what the next read returns.
    /// </summary>
    public class BaseNameCompatibility : INameCompatibility
    {
        /// <summary>
        /// Gets the dictionary of table name compatibility mappings
        /// </summary>
        public Dictionary<Type, string> TableNames => new Dictionary<Type, string>
        {
            { typeof(SmartCampaign), "FnSmartCampaign" },
            { typeof(SmartCampaignProduct), "FnSmartCampaignProduct" },
            { typeof(SmartCampaignReport), "FnSmartCampaignReport" },
            { typeof(SmartCampaignRequirement), "FnSmartCampaignRequirement" },
            { typeof(MessageQueue), "FnMessageQueue" },

            { typeof(SmartCampaignUnsubscriber), "FnSmartCampaignUnsubscriber" },
            { typeof(SmartCampaignEmailRedirect), "FnSmartCampaignEmailRedirect" },

        };

        /// <summary>
        /// Gets the dictionary of column name compatibility mappings
        /// </summary>
        public Dictionary<(Type, string), string> ColumnName => new Dictionary<(Type, string), string>
        {
        };
    }
}
