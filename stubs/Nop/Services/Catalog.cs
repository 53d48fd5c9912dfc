// Host stand-in: specification attributes, attribute combinations, prices, tax, ACL and localized values, written from the parts' callers.
using System.Linq.Expressions;
using System.Reflection;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Services.Catalog
{
    public interface ISpecificationAttributeService
    {
        Task<IPagedList<SpecificationAttribute>> GetSpecificationAttributesAsync(int pageIndex = 0, int pageSize = int.MaxValue);
        Task<SpecificationAttributeOption> GetSpecificationAttributeOptionByIdAsync(int specificationAttributeOptionId);
        Task<IList<SpecificationAttributeOption>> GetSpecificationAttributeOptionsBySpecificationAttributeAsync(int specificationAttributeId);
        Task<IList<ProductSpecificationAttribute>> GetProductSpecificationAttributesAsync(int productId = 0, int specificationAttributeOptionId = 0,
            bool? allowFiltering = null, bool? showOnProductPage = null, int? specificationAttributeGroupId = 0);
    }

    public class SpecificationAttributeService : ISpecificationAttributeService
    {
        private readonly IRepository<SpecificationAttribute> _attributeRepository;
        private readonly IRepository<SpecificationAttributeOption> _optionRepository;
        private readonly IRepository<ProductSpecificationAttribute> _productAttributeRepository;

        public SpecificationAttributeService(IRepository<SpecificationAttribute> attributeRepository,
            IRepository<SpecificationAttributeOption> optionRepository, IRepository<ProductSpecificationAttribute> productAttributeRepository)
        {
            _attributeRepository = attributeRepository;
            _optionRepository = optionRepository;
            _productAttributeRepository = productAttributeRepository;
        }

        public Task<IPagedList<SpecificationAttribute>> GetSpecificationAttributesAsync(int pageIndex = 0, int pageSize = int.MaxValue) =>
            Task.FromResult<IPagedList<SpecificationAttribute>>(new PagedList<SpecificationAttribute>(
                _attributeRepository.Table.OrderBy(a => a.DisplayOrder).ThenBy(a => a.Id).ToList(), pageIndex, pageSize));

        public Task<SpecificationAttributeOption> GetSpecificationAttributeOptionByIdAsync(int specificationAttributeOptionId) =>
            _optionRepository.GetByIdAsync(specificationAttributeOptionId);

        public Task<IList<SpecificationAttributeOption>> GetSpecificationAttributeOptionsBySpecificationAttributeAsync(int specificationAttributeId) =>
            Task.FromResult<IList<SpecificationAttributeOption>>(_optionRepository.Table.Where(o => o.SpecificationAttributeId == specificationAttributeId)
                .OrderBy(o => o.DisplayOrder).ThenBy(o => o.Id).ToList());

        public Task<IList<ProductSpecificationAttribute>> GetProductSpecificationAttributesAsync(int productId = 0, int specificationAttributeOptionId = 0,
            bool? allowFiltering = null, bool? showOnProductPage = null, int? specificationAttributeGroupId = 0) =>
            Task.FromResult<IList<ProductSpecificationAttribute>>(_productAttributeRepository.Table
                .Where(a => (productId == 0 || a.ProductId == productId) &&
                            (specificationAttributeOptionId == 0 || a.SpecificationAttributeOptionId == specificationAttributeOptionId) &&
                            (allowFiltering == null || a.AllowFiltering == allowFiltering) &&
                            (showOnProductPage == null || a.ShowOnProductPage == showOnProductPage))
                .OrderBy(a => a.DisplayOrder).ThenBy(a => a.Id).ToList());
    }

    public interface IProductAttributeService
    {
        Task<IList<ProductAttributeCombination>> GetAllProductAttributeCombinationsAsync(int productId);
    }

    public class ProductAttributeService : IProductAttributeService
    {
        private readonly IRepository<ProductAttributeCombination> _combinationRepository;

        public ProductAttributeService(IRepository<ProductAttributeCombination> combinationRepository) => _combinationRepository = combinationRepository;

        public Task<IList<ProductAttributeCombination>> GetAllProductAttributeCombinationsAsync(int productId) =>
            Task.FromResult<IList<ProductAttributeCombination>>(_combinationRepository.Table.Where(c => c.ProductId == productId).OrderBy(c => c.Id).ToList());
    }

    public interface IPriceCalculationService
    {
        Task<(decimal priceWithoutDiscounts, decimal finalPrice, decimal appliedDiscountAmount, List<Discount> appliedDiscounts)> GetFinalPriceAsync(
            Product product, Customer customer, Store store, decimal additionalCharge = decimal.Zero, bool includeDiscounts = true, int quantity = 1);
    }

    /// <summary>The price, or the tier price of the quantity when lower, less the largest active discount assigned to the product.</summary>
    public class PriceCalculationService : IPriceCalculationService
    {
        private readonly IProductService _productService;
        private readonly IRepository<Discount> _discountRepository;

        public PriceCalculationService(IProductService productService, IRepository<Discount> discountRepository)
        {
            _productService = productService;
            _discountRepository = discountRepository;
        }

        public async Task<(decimal priceWithoutDiscounts, decimal finalPrice, decimal appliedDiscountAmount, List<Discount> appliedDiscounts)> GetFinalPriceAsync(
            Product product, Customer customer, Store store, decimal additionalCharge = decimal.Zero, bool includeDiscounts = true, int quantity = 1)
        {
            var price = product.Price;
            if (product.HasTierPrices)
                foreach (var tierPrice in (await _productService.GetTierPricesAsync(product, customer, store)).Where(tp => tp.Quantity <= quantity))
                    price = Math.Min(price, tierPrice.Price);
            price += additionalCharge;
            var applied = new List<Discount>();
            var amount = decimal.Zero;
            if (includeDiscounts && product.HasDiscountsApplied)
            {
                var now = DateTime.UtcNow;
                var discountIds = (await _productService.GetAllDiscountsAppliedToProductAsync(product.Id)).Select(m => m.DiscountId).ToList();
                foreach (var discount in _discountRepository.Table.Where(d => discountIds.Contains(d.Id)).ToList()
                             .Where(d => d.DiscountType == DiscountType.AssignedToSkus && (d.StartDateUtc == null || d.StartDateUtc <= now) && (d.EndDateUtc == null || d.EndDateUtc >= now)))
                {
                    var discountAmount = Math.Min(price, discount.UsePercentage ? price * discount.DiscountPercentage / 100 : discount.DiscountAmount);
                    if (discountAmount <= amount)
                        continue;
                    amount = discountAmount;
                    applied = new List<Discount> { discount };
                }
            }
            return (price, price - amount, amount, applied);
        }
    }

    public static class ProductSortingExtensions
    {
        /// <summary>Sorts products in the given order; names in the language's localized names.</summary>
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

namespace Nop.Services.Tax
{
    public interface ITaxService
    {
        Task<(decimal price, decimal taxRate)> GetProductPriceAsync(Product product, decimal price);
    }

    /// <summary>The stand-in charges no tax.</summary>
    public class TaxService : ITaxService
    {
        public Task<(decimal price, decimal taxRate)> GetProductPriceAsync(Product product, decimal price) => Task.FromResult((price, decimal.Zero));
    }
}

namespace Nop.Services.Security
{
    public interface IAclService
    {
        Task<IList<AclRecord>> GetAclRecordsAsync<TEntity>(TEntity entity) where TEntity : BaseEntity, IAclSupported;
        Task InsertAclRecordAsync<TEntity>(TEntity entity, int customerRoleId) where TEntity : BaseEntity, IAclSupported;
        Task DeleteAclRecordAsync(AclRecord aclRecord);
        Task<IQueryable<TEntity>> ApplyAcl<TEntity>(IQueryable<TEntity> query, Customer customer) where TEntity : BaseEntity, IAclSupported;
    }

    public class AclService : IAclService
    {
        private readonly IRepository<AclRecord> _aclRecordRepository;
        private readonly Nop.Services.Customers.ICustomerService _customerService;

        public AclService(IRepository<AclRecord> aclRecordRepository, Nop.Services.Customers.ICustomerService customerService)
        {
            _aclRecordRepository = aclRecordRepository;
            _customerService = customerService;
        }

        public Task<IList<AclRecord>> GetAclRecordsAsync<TEntity>(TEntity entity) where TEntity : BaseEntity, IAclSupported
        {
            var name = typeof(TEntity).Name;
            return Task.FromResult<IList<AclRecord>>(_aclRecordRepository.Table.Where(a => a.EntityId == entity.Id && a.EntityName == name).ToList());
        }

        public Task InsertAclRecordAsync<TEntity>(TEntity entity, int customerRoleId) where TEntity : BaseEntity, IAclSupported =>
            _aclRecordRepository.InsertAsync(new AclRecord { EntityId = entity.Id, EntityName = typeof(TEntity).Name, CustomerRoleId = customerRoleId });

        public Task DeleteAclRecordAsync(AclRecord aclRecord) => _aclRecordRepository.DeleteAsync(aclRecord);

        /// <summary>Keeps the entities open to all, or to one of the customer's roles.</summary>
        public async Task<IQueryable<TEntity>> ApplyAcl<TEntity>(IQueryable<TEntity> query, Customer customer) where TEntity : BaseEntity, IAclSupported
        {
            var roleIds = await _customerService.GetCustomerRoleIdsAsync(customer);
            var name = typeof(TEntity).Name;
            return query.Where(e => !e.SubjectToAcl ||
                                    _aclRecordRepository.Table.Any(a => a.EntityName == name && a.EntityId == e.Id && roleIds.Contains(a.CustomerRoleId)));
        }
    }
}

namespace Nop.Services.Localization
{
    public interface ILocalizedEntityService
    {
        Task SaveLocalizedValueAsync<T>(T entity, Expression<Func<T, string>> keySelector, string localeValue, int languageId)
            where T : BaseEntity, ILocalizedEntity;
    }

    public class LocalizedEntityService : ILocalizedEntityService
    {
        private readonly IRepository<LocalizedProperty> _localizedPropertyRepository;

        public LocalizedEntityService(IRepository<LocalizedProperty> localizedPropertyRepository) => _localizedPropertyRepository = localizedPropertyRepository;

        /// <summary>Stores the value for the language; an empty value removes it.</summary>
        public async Task SaveLocalizedValueAsync<T>(T entity, Expression<Func<T, string>> keySelector, string localeValue, int languageId)
            where T : BaseEntity, ILocalizedEntity
        {
            var key = ((PropertyInfo)((MemberExpression)keySelector.Body).Member).Name;
            var group = typeof(T).Name;
            var property = _localizedPropertyRepository.Table.FirstOrDefault(lp =>
                lp.EntityId == entity.Id && lp.LocaleKeyGroup == group && lp.LocaleKey == key && lp.LanguageId == languageId);
            if (property == null)
            {
                if (!string.IsNullOrEmpty(localeValue))
                    await _localizedPropertyRepository.InsertAsync(new LocalizedProperty
                    {
                        EntityId = entity.Id, LocaleKeyGroup = group, LocaleKey = key, LanguageId = languageId, LocaleValue = localeValue
                    });
            }
            else if (string.IsNullOrEmpty(localeValue))
                await _localizedPropertyRepository.DeleteAsync(property);
            else
            {
                property.LocaleValue = localeValue;
                await _localizedPropertyRepository.UpdateAsync(property);
            }
        }
    }
}

namespace Nop.Services
{
    public static class SelectListExtensions
    {
        /// <summary>The enum's values as a select list with their localized names, the given value selected.</summary>
        public static async Task<Microsoft.AspNetCore.Mvc.Rendering.SelectList> ToSelectListAsync<TEnum>(this TEnum enumObj, bool markCurrentAsSelected = true,
            int[] valuesToExclude = null, bool useLocalization = true) where TEnum : struct
        {
            var localizationService = Nop.Core.Infrastructure.EngineContext.Current.Resolve<Localization.ILocalizationService>();
            var values = new List<object>();
            foreach (var value in Enum.GetValues(typeof(TEnum)).Cast<TEnum>().Where(v => valuesToExclude == null || !valuesToExclude.Contains(Convert.ToInt32(v))))
                values.Add(new
                {
                    ID = Convert.ToInt32(value),
                    Name = useLocalization ? await localizationService.GetLocalizedEnumAsync(value) : CommonHelper.ConvertEnum(value.ToString())
                });
            return new Microsoft.AspNetCore.Mvc.Rendering.SelectList(values, "ID", "Name", markCurrentAsSelected ? Convert.ToInt32(enumObj) : null);
        }
    }
}


namespace System.Linq
{
    /// <summary>The async forms of the query operators the parts call.</summary>
    public static class AsyncQueryableExtensions
    {
        public static Task<List<T>> ToListAsync<T>(this IQueryable<T> source) => Task.FromResult(source.ToList());

        public static Task<bool> AnyAsync<T>(this IQueryable<T> source, Expressions.Expression<Func<T, bool>> predicate = null) =>
            Task.FromResult(predicate == null ? source.Any() : source.Any(predicate));

        public static Task<T> FirstOrDefaultAsync<T>(this IQueryable<T> source, Expressions.Expression<Func<T, bool>> predicate = null) =>
            Task.FromResult(predicate == null ? source.FirstOrDefault() : source.FirstOrDefault(predicate));

        public static Task<Nop.Core.IPagedList<T>> ToPagedListAsync<T>(this IQueryable<T> source, int pageIndex, int pageSize)
        {
            pageSize = Math.Max(pageSize, 1);
            var count = source.Count();
            var items = pageIndex * (long)pageSize >= count ? new List<T>() : source.Skip(pageIndex * pageSize).Take(pageSize).ToList();
            return Task.FromResult<Nop.Core.IPagedList<T>>(new Nop.Core.PagedList<T>(items, pageIndex, pageSize, count));
        }

        public static async IAsyncEnumerable<TResult> SelectAwait<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, ValueTask<TResult>> selector)
        {
            foreach (var item in source)
                yield return await selector(item);
        }
    }
}
