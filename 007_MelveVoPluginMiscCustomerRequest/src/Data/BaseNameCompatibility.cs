/*
 * Tells the data layer which table name to use for each of the plugin's eight entity types (each
 * one's own class name) and overrides no column names.
 */
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using Nop.Data.Mapping;
using System;
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.CustomerRequests.Data
{
    public class BaseNameCompatibility : INameCompatibility
    {
        /// <summary>
        /// A new dictionary is built on every read, so a caller that changes the returned map does
        /// not affect later reads.
        /// </summary>
        public Dictionary<Type, string> TableNames => new Dictionary<Type, string>
        {
            { typeof(RequestType), nameof(RequestType) },
            { typeof(RequestTypeProduct), nameof(RequestTypeProduct) },
            { typeof(RequestTypeCategory), nameof(RequestTypeCategory) },
            { typeof(RequestTypeManufacturer), nameof(RequestTypeManufacturer) },
            { typeof(RequestTypeCondition), nameof(RequestTypeCondition) },
            { typeof(RequestTypeAttribute), nameof(RequestTypeAttribute) },
            { typeof(RequestTypeAttributeValue), nameof(RequestTypeAttributeValue) },

             { typeof(CustomerRequest), nameof(CustomerRequest) }
        };

        /// <summary>
        /// Empty, so every column keeps the name the mapping layer derives for it.
        /// </summary>
        public Dictionary<(Type, string), string> ColumnName => new Dictionary<(Type, string), string>
        {
        };
    }
}
