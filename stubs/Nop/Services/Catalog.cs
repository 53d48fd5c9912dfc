// Host stand-in: product sorting and the async query operators the parts call, written from the parts' callers.
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Localization;
using Nop.Data;

namespace Nop.Services.Catalog
{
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

namespace System.Linq
{
    /// <summary>The async forms of the query operators the parts call.</summary>
    public static class AsyncQueryableExtensions
    {
        public static Task<bool> AnyAsync<T>(this IQueryable<T> source, Expressions.Expression<Func<T, bool>> predicate = null) =>
            Task.FromResult(predicate == null ? source.Any() : source.Any(predicate));

        public static Task<T> FirstOrDefaultAsync<T>(this IQueryable<T> source, Expressions.Expression<Func<T, bool>> predicate = null) =>
            Task.FromResult(predicate == null ? source.FirstOrDefault() : source.FirstOrDefault(predicate));
    }
}
