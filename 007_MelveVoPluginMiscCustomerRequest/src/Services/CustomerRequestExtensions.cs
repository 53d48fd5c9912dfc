/*
 * Extension lookups that scan a list of request-type links and return the first entry matching
 * both an item id and a request type id, or null.
 */
using System.Collections.Generic;
using MelveVo.Plugin.Misc.CustomerRequests.Domain;

namespace MelveVo.Plugin.Misc.CustomerRequests.Services
{
    public static class CustomerRequestExtensions
    {
        /// <summary>
        /// A linear scan in list order, so with duplicate pairs the entry at the lower index wins.
        /// </summary>
        public static RequestTypeProduct FindCustomerRequestProduct(this IList<RequestTypeProduct> source,
            int productId, int requestTypeId)
        {
            foreach (var product in source)
                if ((product.ProductId == productId) && (product.RequestTypeId == requestTypeId))
                    return product;

            // Reached on an empty list or when no entry matches both ids.
            return null;
        }

        public static RequestTypeCategory FindCustomerRequestCategory(this IList<RequestTypeCategory> source,
            int categoryId, int requestTypeId)
        {
            // Same rule as the product lookup, keyed on CategoryId.
            foreach (var category in source)
                if ((category.CategoryId == categoryId) && (category.RequestTypeId == requestTypeId))
                    return category;

            return null;
        }

        public static RequestTypeManufacturer FindCustomerRequestManufacturer(this IList<RequestTypeManufacturer> source,
            int manufacturerId, int requestTypeId)
        {
            // Same rule, keyed on ManufacturerId.
            foreach (var manufacturer in source)
                if ((manufacturer.ManufacturerId == manufacturerId) && (manufacturer.RequestTypeId == requestTypeId))
                    return manufacturer;

            return null;
        }
    }
}
