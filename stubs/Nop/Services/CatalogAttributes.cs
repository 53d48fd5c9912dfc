// Host stand-in: product and specification attributes and final prices, written from the parts' callers.
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Attributes;

namespace Nop.Services.Catalog
{
    public static class ProductAttributeExtensions
    {
        public static bool ShouldHaveValues(this ProductAttributeMapping productAttributeMapping) =>
            productAttributeMapping?.AttributeControlType is AttributeControlType.DropdownList or AttributeControlType.RadioList
                or AttributeControlType.Checkboxes or AttributeControlType.ColorSquares or AttributeControlType.ImageSquares
                or AttributeControlType.ReadonlyCheckboxes;
    }

    public interface IProductAttributeService
    {
        Task<IList<ProductAttributeMapping>> GetProductAttributeMappingsByProductIdAsync(int productId);
        Task<ProductAttribute> GetProductAttributeByIdAsync(int productAttributeId);
        Task<IList<ProductAttributeValue>> GetProductAttributeValuesAsync(int productAttributeMappingId);
    }

    public class ProductAttributeService : IProductAttributeService
    {
        private readonly IRepository<ProductAttributeMapping> _mappingRepository;
        private readonly IRepository<ProductAttribute> _attributeRepository;
        private readonly IRepository<ProductAttributeValue> _valueRepository;

        public ProductAttributeService(IRepository<ProductAttributeMapping> mappingRepository, IRepository<ProductAttribute> attributeRepository,
            IRepository<ProductAttributeValue> valueRepository)
        {
            _mappingRepository = mappingRepository;
            _attributeRepository = attributeRepository;
            _valueRepository = valueRepository;
        }

        public Task<IList<ProductAttributeMapping>> GetProductAttributeMappingsByProductIdAsync(int productId) =>
            Task.FromResult<IList<ProductAttributeMapping>>(_mappingRepository.Table.Where(m => m.ProductId == productId).OrderBy(m => m.Id).ToList());

        public Task<ProductAttribute> GetProductAttributeByIdAsync(int productAttributeId) => _attributeRepository.GetByIdAsync(productAttributeId);

        public Task<IList<ProductAttributeValue>> GetProductAttributeValuesAsync(int productAttributeMappingId) =>
            Task.FromResult<IList<ProductAttributeValue>>(_valueRepository.Table.Where(v => v.ProductAttributeMappingId == productAttributeMappingId).OrderBy(v => v.Id).ToList());
    }

    public interface IProductAttributeParser
    {
        Task<IList<ProductAttributeValue>> ParseProductAttributeValuesAsync(string attributesXml, int productAttributeMappingId = 0);
        Task<bool> AreProductAttributesEqualAsync(string attributesXml1, string attributesXml2, bool ignoreNonCombinableAttributes, bool ignoreQuantity = true);
    }

    public class ProductAttributeParser : IProductAttributeParser
    {
        private readonly IRepository<ProductAttributeValue> _valueRepository;

        public ProductAttributeParser(IRepository<ProductAttributeValue> valueRepository) => _valueRepository = valueRepository;

        private static List<(int mappingId, string value)> Parse(string attributesXml) =>
            AttributeParser<ProductAttributeMapping, ProductAttributeValue>.Attributes(attributesXml)
                .SelectMany(a => a.Elements("ProductAttributeValue").Select(v => ((int?)a.Attribute("ID") ?? 0, ((string)v.Element("Value") ?? "").Trim())))
                .OrderBy(p => p.Item1).ThenBy(p => p.Item2).ToList();

        public Task<IList<ProductAttributeValue>> ParseProductAttributeValuesAsync(string attributesXml, int productAttributeMappingId = 0)
        {
            var ids = Parse(attributesXml).Where(p => productAttributeMappingId == 0 || p.mappingId == productAttributeMappingId)
                .Select(p => int.TryParse(p.value, out var id) ? id : 0).ToList();
            return Task.FromResult<IList<ProductAttributeValue>>(_valueRepository.Table.Where(v => ids.Contains(v.Id)).ToList());
        }

        public Task<bool> AreProductAttributesEqualAsync(string attributesXml1, string attributesXml2, bool ignoreNonCombinableAttributes, bool ignoreQuantity = true) =>
            Task.FromResult(Parse(attributesXml1).SequenceEqual(Parse(attributesXml2)));
    }

    public interface IProductAttributeFormatter
    {
        Task<string> FormatAttributesAsync(Product product, string attributesXml);
    }

    public class ProductAttributeFormatter : IProductAttributeFormatter
    {
        private readonly IProductAttributeParser _parser;
        private readonly IRepository<ProductAttributeMapping> _mappingRepository;
        private readonly IRepository<ProductAttribute> _attributeRepository;

        public ProductAttributeFormatter(IProductAttributeParser parser, IRepository<ProductAttributeMapping> mappingRepository,
            IRepository<ProductAttribute> attributeRepository)
        {
            _parser = parser;
            _mappingRepository = mappingRepository;
            _attributeRepository = attributeRepository;
        }

        /// <summary>"Attribute: value" per selected value, one per line.</summary>
        public async Task<string> FormatAttributesAsync(Product product, string attributesXml)
        {
            var lines = new List<string>();
            foreach (var value in await _parser.ParseProductAttributeValuesAsync(attributesXml))
            {
                var mapping = await _mappingRepository.GetByIdAsync(value.ProductAttributeMappingId);
                var attribute = mapping == null ? null : await _attributeRepository.GetByIdAsync(mapping.ProductAttributeId);
                lines.Add($"{attribute?.Name}: {value.Name}");
            }
            return string.Join("<br />", lines);
        }
    }

    public interface ISpecificationAttributeService
    {
        Task<IPagedList<SpecificationAttribute>> GetAllSpecificationAttributesAsync(int pageIndex = 0, int pageSize = int.MaxValue);
        Task<IList<ProductSpecificationAttribute>> GetProductSpecificationAttributesAsync(int productId = 0);
        Task<SpecificationAttributeOption> GetSpecificationAttributeOptionByIdAsync(int specificationAttributeOptionId);
        Task<SpecificationAttribute> GetSpecificationAttributeByIdAsync(int specificationAttributeId);
    }

    public class SpecificationAttributeService : ISpecificationAttributeService
    {
        private readonly IRepository<SpecificationAttribute> _attributeRepository;
        private readonly IRepository<SpecificationAttributeOption> _optionRepository;
        private readonly IRepository<ProductSpecificationAttribute> _productRepository;

        public SpecificationAttributeService(IRepository<SpecificationAttribute> attributeRepository,
            IRepository<SpecificationAttributeOption> optionRepository, IRepository<ProductSpecificationAttribute> productRepository)
        {
            _attributeRepository = attributeRepository;
            _optionRepository = optionRepository;
            _productRepository = productRepository;
        }

        public Task<IPagedList<SpecificationAttribute>> GetAllSpecificationAttributesAsync(int pageIndex = 0, int pageSize = int.MaxValue) =>
            Task.FromResult<IPagedList<SpecificationAttribute>>(new PagedList<SpecificationAttribute>(_attributeRepository.Table.OrderBy(a => a.Name).ToList(), pageIndex, pageSize));

        public Task<IList<ProductSpecificationAttribute>> GetProductSpecificationAttributesAsync(int productId = 0) =>
            Task.FromResult<IList<ProductSpecificationAttribute>>(_productRepository.Table.Where(p => productId == 0 || p.ProductId == productId).ToList());

        public Task<SpecificationAttributeOption> GetSpecificationAttributeOptionByIdAsync(int specificationAttributeOptionId) =>
            _optionRepository.GetByIdAsync(specificationAttributeOptionId);

        public Task<SpecificationAttribute> GetSpecificationAttributeByIdAsync(int specificationAttributeId) =>
            _attributeRepository.GetByIdAsync(specificationAttributeId);
    }

    public interface IPriceCalculationService
    {
        Task<(decimal priceWithoutDiscounts, decimal finalPrice, decimal appliedDiscountAmount, List<Nop.Core.Domain.Discounts.Discount> appliedDiscounts)> GetFinalPriceAsync(Product product, Customer customer, Store store);
    }

    /// <summary>The stand-in's final price is the product's price.</summary>
    public class PriceCalculationService : IPriceCalculationService
    {
        public Task<(decimal priceWithoutDiscounts, decimal finalPrice, decimal appliedDiscountAmount, List<Nop.Core.Domain.Discounts.Discount> appliedDiscounts)> GetFinalPriceAsync(Product product, Customer customer, Store store) =>
            Task.FromResult((product.Price, product.Price, 0m, new List<Nop.Core.Domain.Discounts.Discount>()));
    }
}
