// Host stand-in: product sorting, written from the parts' callers.
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Localization;
using Nop.Data;

namespace Nop.Services.Catalog
{
    /// <summary>
    /// currentLanguage and localizedPropertyRepository go unused; nopCommerce sorts names by their
    /// translation into the current language.
    /// </summary>
    public static class ProductSortingExtensions
    {
        /// <summary>Sorts products in the given order (names as stored).</summary>
        public static IQueryable<Product> OrderBy(this IQueryable<Product> productsQuery, IRepository<LocalizedProperty> localizedPropertyRepository,
            Language currentLanguage, ProductSortingEnum orderBy) => orderBy switch
        {
            ProductSortingEnum.NameAsc => productsQuery.OrderBy(p => p.Name),
            ProductSortingEnum.NameDesc => productsQuery.OrderByDescending(p => p.Name),
            ProductSortingEnum.PriceAsc => productsQuery.OrderBy(p => p.Price),
            ProductSortingEnum.PriceDesc => productsQuery.OrderByDescending(p => p.Price),
            ProductSortingEnum.CreatedOn => productsQuery.OrderByDescending(p => p.CreatedOnUtc),
            _ => productsQuery.OrderBy(p => p.DisplayOrder).ThenBy(p => p.Id)
        };
    }
}
