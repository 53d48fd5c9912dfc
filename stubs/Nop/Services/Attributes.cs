// Host stand-in: product and specification attributes, prices and tax, the cart, ACL, e-mail accounts and the queue,
// downloads, countries, dates and HTML, written from the parts' callers.
using System.Net;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Services.Catalog
{
    public interface IPriceCalculationService
    {
        Task<decimal> GetProductAttributeValuePriceAdjustmentAsync(Product product, ProductAttributeValue value, Customer customer, Store store, decimal? productPrice = null, int quantity = 1);
        /// <summary>The price, or the tier price of the quantity when lower, less the largest active discount assigned to the product.</summary>
        Task<(decimal priceWithoutDiscounts, decimal finalPrice, decimal appliedDiscountAmount, List<Nop.Core.Domain.Discounts.Discount> appliedDiscounts)> GetFinalPriceAsync(
            Product product, Customer customer, Store store, decimal additionalCharge = decimal.Zero, bool includeDiscounts = true, int quantity = 1);
    }

    public class PriceCalculationService : IPriceCalculationService
    {
        /// <summary>
        /// Returns the stored PriceAdjustment whatever the product, customer, store, price or
        /// quantity; nopCommerce also applies a percentage adjustment to the product price and
        /// prices values linked to an associated product.
        /// </summary>
        public Task<decimal> GetProductAttributeValuePriceAdjustmentAsync(Product product, ProductAttributeValue value, Customer customer, Store store, decimal? productPrice = null, int quantity = 1) =>
            Task.FromResult(value.PriceAdjustment);

        /// <summary>The price, or the tier price of the quantity when lower, less the largest active discount assigned to the product.</summary>
        public async Task<(decimal priceWithoutDiscounts, decimal finalPrice, decimal appliedDiscountAmount, List<Nop.Core.Domain.Discounts.Discount> appliedDiscounts)> GetFinalPriceAsync(
            Product product, Customer customer, Store store, decimal additionalCharge = decimal.Zero, bool includeDiscounts = true, int quantity = 1)
        {
            var productService = Nop.Core.Infrastructure.EngineContext.Current.Resolve<IProductService>();
            var price = product.Price;
            // Keeps the lowest of the base price and every tier price whose quantity is reached;
            // nopCommerce uses the one tier with the highest quantity reached.
            if (product.HasTierPrices)
                foreach (var tierPrice in (await productService.GetTierPricesAsync(product, customer, store)).Where(tp => tp.Quantity <= quantity))
                    price = Math.Min(price, tierPrice.Price);
            price += additionalCharge;
            var applied = new List<Nop.Core.Domain.Discounts.Discount>();
            var amount = decimal.Zero;
            if (includeDiscounts && product.HasDiscountsApplied)
            {
                var now = DateTime.UtcNow;
                var discountIds = (await productService.GetAllDiscountsAppliedToProductAsync(product.Id)).Select(m => m.DiscountId).ToList();
                var discounts = Nop.Core.Infrastructure.EngineContext.Current.Resolve<IRepository<Nop.Core.Domain.Discounts.Discount>>().Table
                    .Where(d => discountIds.Contains(d.Id)).ToList();
                // Only dated-active discounts assigned to SKUs count, with no requirement check,
                // and the single largest is taken; nopCommerce also weighs category, manufacturer
                // and all-products discounts and can combine cumulative ones.
                foreach (var discount in discounts.Where(d => d.DiscountType == Nop.Core.Domain.Discounts.DiscountType.AssignedToSkus &&
                             (d.StartDateUtc == null || d.StartDateUtc <= now) && (d.EndDateUtc == null || d.EndDateUtc >= now)))
                {
                    var discountAmount = Math.Min(price, discount.UsePercentage ? price * discount.DiscountPercentage / 100 : discount.DiscountAmount);
                    if (discountAmount <= amount)
                        continue;
                    amount = discountAmount;
                    applied = new List<Nop.Core.Domain.Discounts.Discount> { discount };
                }
            }
            return (price, price - amount, amount, applied);
        }
    }
}

namespace Nop.Services.Tax
{
    public interface ITaxService
    {
        Task<(decimal price, decimal taxRate)> GetProductPriceAsync(Product product, decimal price);
        /// <summary>
        /// Ignores includingTax and customer in this stub.
        /// </summary>
        Task<(decimal price, decimal taxRate)> GetProductPriceAsync(Product product, decimal price, bool includingTax, Customer customer) =>
            GetProductPriceAsync(product, price);
    }

    /// <summary>Prices are shown as they are stored: no tax is added.</summary>
    public class TaxService : ITaxService
    {
        public Task<(decimal price, decimal taxRate)> GetProductPriceAsync(Product product, decimal price) => Task.FromResult((price, 0m));
    }
}

namespace Nop.Services.Orders
{
    public interface IShoppingCartService
    {
        Task<IList<ShoppingCartItem>> GetShoppingCartAsync(Customer customer, ShoppingCartType? shoppingCartType = null, int storeId = 0);
        /// <summary>
        /// Gives the product's stored price, no discount and no applied discounts, ignoring
        /// includeDiscounts, attributes and quantity; nopCommerce adds attribute adjustments, tier
        /// prices and discounts.
        /// </summary>
        async Task<(decimal unitPrice, decimal discountAmount, List<Nop.Core.Domain.Discounts.Discount> appliedDiscounts)> GetUnitPriceAsync(ShoppingCartItem shoppingCartItem, bool includeDiscounts) =>
            ((await Nop.Core.Infrastructure.EngineContext.Current.Resolve<IRepository<Product>>().GetByIdAsync(shoppingCartItem.ProductId))?.Price ?? 0, 0, new());
    }

    public class ShoppingCartService : IShoppingCartService
    {
        private readonly IRepository<ShoppingCartItem> _itemRepository;

        public ShoppingCartService(IRepository<ShoppingCartItem> itemRepository) => _itemRepository = itemRepository;

        public Task<IList<ShoppingCartItem>> GetShoppingCartAsync(Customer customer, ShoppingCartType? shoppingCartType = null, int storeId = 0)
        {
            var typeId = (int?)shoppingCartType;
            return Task.FromResult<IList<ShoppingCartItem>>(_itemRepository.Table.Where(i => i.CustomerId == customer.Id &&
                (typeId == null || i.ShoppingCartTypeId == typeId) && (storeId == 0 || i.StoreId == storeId)).ToList());
        }
    }
}

namespace Nop.Services.Security
{
    public interface IAclService
    {
        Task<IQueryable<TEntity>> ApplyAcl<TEntity>(IQueryable<TEntity> query, Customer customer) where TEntity : BaseEntity, IAclSupported;
        Task<int[]> GetCustomerRoleIdsWithAccessAsync<TEntity>(TEntity entity) where TEntity : BaseEntity, IAclSupported;
        Task InsertAclRecordAsync<TEntity>(TEntity entity, int customerRoleId) where TEntity : BaseEntity, IAclSupported;
        Task<IList<AclRecord>> GetAclRecordsAsync<TEntity>(TEntity entity) where TEntity : BaseEntity, IAclSupported;
        Task DeleteAclRecordAsync(AclRecord aclRecord);
        IList<AclRecord> GetAclRecords<TEntity>(TEntity entity) where TEntity : BaseEntity, IAclSupported => GetAclRecordsAsync(entity).Result;
        void InsertAclRecord<TEntity>(TEntity entity, int customerRoleId) where TEntity : BaseEntity, IAclSupported =>
            InsertAclRecordAsync(entity, customerRoleId).GetAwaiter().GetResult();
        void DeleteAclRecord(AclRecord aclRecord) => DeleteAclRecordAsync(aclRecord).GetAwaiter().GetResult();
        int[] GetCustomerRoleIdsWithAccess<TEntity>(TEntity entity) where TEntity : BaseEntity, IAclSupported => GetCustomerRoleIdsWithAccessAsync(entity).Result;

        /// <summary>Whether the current customer may see the entity.</summary>
        bool Authorize<TEntity>(TEntity entity) where TEntity : BaseEntity, IAclSupported =>
            AuthorizeAsync(entity, Nop.Core.Infrastructure.EngineContext.Current.Resolve<IWorkContext>().CurrentCustomer).Result;
        Task<int[]> GetCustomerRoleIdsWithAccessAsync(int entityId, string entityName) =>
            Task.FromResult(Nop.Core.Infrastructure.EngineContext.Current.Resolve<IRepository<AclRecord>>().Table
                .Where(a => a.EntityId == entityId && a.EntityName == entityName).Select(a => a.CustomerRoleId).ToArray());
        /// <summary>
        /// Counts every role mapping, active or not, and never consults an ignore-ACL setting;
        /// nopCommerce checks only the customer's active roles and grants access when ACL is
        /// switched off.
        /// </summary>
        async Task<bool> AuthorizeAsync<TEntity>(TEntity entity, Customer customer) where TEntity : BaseEntity, IAclSupported
        {
            if (entity == null || customer == null)
                return false;
            if (!entity.SubjectToAcl)
                return true;
            var allowed = await GetCustomerRoleIdsWithAccessAsync(entity);
            return Nop.Core.Infrastructure.EngineContext.Current.Resolve<IRepository<CustomerCustomerRoleMapping>>().Table
                .Any(m => m.CustomerId == customer.Id && allowed.Contains(m.CustomerRoleId));
        }
    }

    public class AclService : IAclService
    {
        private readonly IRepository<AclRecord> _aclRepository;
        private readonly IRepository<CustomerCustomerRoleMapping> _roleMappingRepository;

        public AclService(IRepository<AclRecord> aclRepository, IRepository<CustomerCustomerRoleMapping> roleMappingRepository)
        {
            _aclRepository = aclRepository;
            _roleMappingRepository = roleMappingRepository;
        }

        /// <summary>
        /// Like the default AuthorizeAsync, this filter counts inactive roles and has no ignore-ACL
        /// switch, unlike nopCommerce.
        /// </summary>
        public Task<IQueryable<TEntity>> ApplyAcl<TEntity>(IQueryable<TEntity> query, Customer customer) where TEntity : BaseEntity, IAclSupported
        {
            var name = typeof(TEntity).Name;
            var roleIds = _roleMappingRepository.Table.Where(m => m.CustomerId == customer.Id).Select(m => m.CustomerRoleId).ToList();
            var allowed = _aclRepository.Table.Where(a => a.EntityName == name && roleIds.Contains(a.CustomerRoleId)).Select(a => a.EntityId).ToList();
            return Task.FromResult(query.Where(e => !e.SubjectToAcl || allowed.Contains(e.Id)));
        }

        public async Task<IList<AclRecord>> GetAclRecordsAsync<TEntity>(TEntity entity) where TEntity : BaseEntity, IAclSupported
        {
            var name = typeof(TEntity).Name;
            return await Task.FromResult(_aclRepository.Table.Where(a => a.EntityId == entity.Id && a.EntityName == name).ToList());
        }

        public async Task<int[]> GetCustomerRoleIdsWithAccessAsync<TEntity>(TEntity entity) where TEntity : BaseEntity, IAclSupported =>
            (await GetAclRecordsAsync(entity)).Select(a => a.CustomerRoleId).ToArray();

        public Task InsertAclRecordAsync<TEntity>(TEntity entity, int customerRoleId) where TEntity : BaseEntity, IAclSupported =>
            _aclRepository.InsertAsync(new AclRecord { EntityId = entity.Id, EntityName = typeof(TEntity).Name, CustomerRoleId = customerRoleId });

        public Task DeleteAclRecordAsync(AclRecord aclRecord) => _aclRepository.DeleteAsync(aclRecord);
    }
}

namespace Nop.Services.Messages
{
    public interface IEmailAccountService
    {
        Task<EmailAccount> GetEmailAccountByIdAsync(int emailAccountId);
        Task<IList<EmailAccount>> GetAllEmailAccountsAsync();
        EmailAccount GetEmailAccountById(int emailAccountId) => GetEmailAccountByIdAsync(emailAccountId).Result;
        IList<EmailAccount> GetAllEmailAccounts() => GetAllEmailAccountsAsync().Result;
    }

    public class EmailAccountService : IEmailAccountService
    {
        private readonly IRepository<EmailAccount> _emailAccountRepository;

        public EmailAccountService(IRepository<EmailAccount> emailAccountRepository) => _emailAccountRepository = emailAccountRepository;

        public Task<EmailAccount> GetEmailAccountByIdAsync(int emailAccountId) => _emailAccountRepository.GetByIdAsync(emailAccountId);

        public Task<IList<EmailAccount>> GetAllEmailAccountsAsync() =>
            Task.FromResult<IList<EmailAccount>>(_emailAccountRepository.Table.OrderBy(a => a.Id).ToList());
    }

    public interface IQueuedEmailService
    {
        Task InsertQueuedEmailAsync(QueuedEmail queuedEmail);
        void InsertQueuedEmail(QueuedEmail queuedEmail) => InsertQueuedEmailAsync(queuedEmail).GetAwaiter().GetResult();
        Task<QueuedEmail> GetQueuedEmailByIdAsync(int queuedEmailId) =>
            Nop.Core.Infrastructure.EngineContext.Current.Resolve<IRepository<QueuedEmail>>().GetByIdAsync(queuedEmailId);
    }

    public class QueuedEmailService : IQueuedEmailService
    {
        private readonly IRepository<QueuedEmail> _queuedEmailRepository;

        public QueuedEmailService(IRepository<QueuedEmail> queuedEmailRepository) => _queuedEmailRepository = queuedEmailRepository;

        public Task InsertQueuedEmailAsync(QueuedEmail queuedEmail) => _queuedEmailRepository.InsertAsync(queuedEmail);
    }
}

namespace Nop.Services.Media
{
    public interface IDownloadService
    {
        Task<Download> GetDownloadByGuidAsync(Guid downloadGuid);
        Task InsertDownloadAsync(Download download);
    }

    public class DownloadService : IDownloadService
    {
        private readonly IRepository<Download> _downloadRepository;

        public DownloadService(IRepository<Download> downloadRepository) => _downloadRepository = downloadRepository;

        public Task<Download> GetDownloadByGuidAsync(Guid downloadGuid) =>
            Task.FromResult(downloadGuid == Guid.Empty ? null : _downloadRepository.Table.FirstOrDefault(d => d.DownloadGuid == downloadGuid));

        public Task InsertDownloadAsync(Download download) => _downloadRepository.InsertAsync(download);
    }
}

namespace Nop.Services.Directory
{
    public interface ICountryService
    {
        Task<IList<Country>> GetAllCountriesAsync(int languageId = 0, bool showHidden = false);
        Task<Country> GetCountryByAddressAsync(Address address) =>
            Nop.Core.Infrastructure.EngineContext.Current.Resolve<IRepository<Country>>().GetByIdAsync(address?.CountryId ?? 0);
    }

    public class CountryService : ICountryService
    {
        private readonly IRepository<Country> _countryRepository;

        public CountryService(IRepository<Country> countryRepository) => _countryRepository = countryRepository;

        /// <summary>
        /// languageId is ignored and no store-mapping filter applies; nopCommerce sorts by
        /// localized name when a language is given and, without showHidden, keeps only the current
        /// store's countries.
        /// </summary>
        public Task<IList<Country>> GetAllCountriesAsync(int languageId = 0, bool showHidden = false) =>
            Task.FromResult<IList<Country>>(_countryRepository.Table.Where(c => showHidden || c.Published).OrderBy(c => c.DisplayOrder).ThenBy(c => c.Name).ToList());
    }

    public interface IStateProvinceService
    {
        Task<IList<StateProvince>> GetStateProvincesByCountryIdAsync(int countryId, int languageId = 0, bool showHidden = false);
        Task<StateProvince> GetStateProvinceByAddressAsync(Address address) =>
            Nop.Core.Infrastructure.EngineContext.Current.Resolve<IRepository<StateProvince>>().GetByIdAsync(address?.StateProvinceId ?? 0);
    }

    public class StateProvinceService : IStateProvinceService
    {
        private readonly IRepository<StateProvince> _stateProvinceRepository;

        public StateProvinceService(IRepository<StateProvince> stateProvinceRepository) => _stateProvinceRepository = stateProvinceRepository;

        /// <summary>
        /// languageId is ignored here; nopCommerce sorts by localized name when a language is
        /// given.
        /// </summary>
        public Task<IList<StateProvince>> GetStateProvincesByCountryIdAsync(int countryId, int languageId = 0, bool showHidden = false) =>
            Task.FromResult<IList<StateProvince>>(_stateProvinceRepository.Table.Where(s => s.CountryId == countryId && (showHidden || s.Published))
                .OrderBy(s => s.DisplayOrder).ThenBy(s => s.Name).ToList());
    }
}

namespace Nop.Services.Html
{
    public interface IHtmlFormatter
    {
        string FormatText(string text, bool stripTags, bool convertPlainTextToHtml, bool allowHtml, bool allowBBCode, bool resolveLinks, bool addNoFollowTag);
    }

    public class HtmlFormatter : IHtmlFormatter
    {
        public string FormatText(string text, bool stripTags, bool convertPlainTextToHtml, bool allowHtml, bool allowBBCode, bool resolveLinks, bool addNoFollowTag)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            // stripTags, allowBBCode, resolveLinks and addNoFollowTag are ignored, and with
            // allowHtml the text passes unchanged; nopCommerce strips tags, converts BBCode and
            // turns URLs into links as those flags ask.
            if (!allowHtml)
                text = WebUtility.HtmlEncode(text);
            if (convertPlainTextToHtml)
                text = text.Replace("\r\n", "<br />").Replace("\n", "<br />");
            return text;
        }
    }
}
