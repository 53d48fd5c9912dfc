// Host stand-in: product and specification attributes and final prices, written from the parts' callers.
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Attributes;
using System.Xml.Linq;

namespace Nop.Services.Catalog
{
    public interface IProductAttributeParser
    {
        Task<IList<ProductAttributeValue>> ParseProductAttributeValuesAsync(string attributesXml, int productAttributeMappingId = 0);
        Task<bool> AreProductAttributesEqualAsync(string attributesXml1, string attributesXml2, bool ignoreNonCombinableAttributes, bool ignoreQuantity = true);
        string AddProductAttribute(string attributesXml, ProductAttributeMapping productAttributeMapping, string value);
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

        /// <summary>
        /// ignoreNonCombinableAttributes and ignoreQuantity are ignored: two strings match when
        /// their sorted mapping-ID and trimmed-value pairs match; nopCommerce can skip
        /// non-combinable attributes and also compares quantities.
        /// </summary>
        public Task<bool> AreProductAttributesEqualAsync(string attributesXml1, string attributesXml2, bool ignoreNonCombinableAttributes, bool ignoreQuantity = true) =>
            Task.FromResult(Parse(attributesXml1).SequenceEqual(Parse(attributesXml2)));

        /// <summary>Adds the value to the mapping's attribute element, creating the element where it is missing.</summary>
        public string AddProductAttribute(string attributesXml, ProductAttributeMapping productAttributeMapping, string value)
        {
            var document = string.IsNullOrWhiteSpace(attributesXml) ? new XDocument(new XElement("Attributes")) : XDocument.Parse(attributesXml);
            var attribute = document.Root.Elements("Attribute").FirstOrDefault(a => (int?)a.Attribute("ID") == productAttributeMapping.Id);
            if (attribute == null)
                document.Root.Add(attribute = new XElement("Attribute", new XAttribute("ID", productAttributeMapping.Id)));
            attribute.Add(new XElement("ProductAttributeValue", new XElement("Value", value)));
            return document.Root.ToString(SaveOptions.DisableFormatting);
        }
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
            // Only values stored as attribute-value IDs are listed, without prices or typed-in
            // text; nopCommerce's formatter also renders those and gift card details.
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

}
