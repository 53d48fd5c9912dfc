// Host stand-in: the public pages the parts plug into (home, catalog pages, cart, checkout completed, registration, order details).
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Tax;
using Nop.Data;
using Nop.Services.Customers;
using Nop.Services.Events;
using Nop.Services.Orders;
using Nop.Web.Models.Checkout;

namespace Nop.Web.Controllers
{
    public class HomeController : BasePublicController
    {
        private readonly IRepository<Product> _productRepository;

        public HomeController(IRepository<Product> productRepository) => _productRepository = productRepository;

        public IActionResult Index() =>
            View(_productRepository.Table.Where(p => p.ShowOnHomepage && p.Published && !p.Deleted).OrderBy(p => p.DisplayOrder).ToList());
    }

    /// <summary>Product, category and manufacturer pages, found by their slug.</summary>
    public class CatalogController : BasePublicController
    {
        private readonly IRepository<UrlRecord> _urlRecordRepository;

        public CatalogController(IRepository<UrlRecord> urlRecordRepository) => _urlRecordRepository = urlRecordRepository;

        private IActionResult Page<T>(string seName, string routeKey) where T : BaseEntity
        {
            var id = _urlRecordRepository.Table.Where(u => u.Slug == seName && u.EntityName == typeof(T).Name && u.IsActive)
                .Select(u => u.EntityId).FirstOrDefault();
            // Unpublished or deleted entities are shown too; nopCommerce's product page returns
            // not found for a deleted product and hides an unpublished one from customers.
            var entity = HttpContext.RequestServices.GetRequiredService<IRepository<T>>().Table.FirstOrDefault(e => e.Id == id);
            if (entity == null)
                return NotFound();
            RouteData.Values[routeKey] = entity.Id;
            return View(typeof(T).Name, entity);
        }

        public IActionResult Product(string seName) => Page<Product>(seName, "productId");

        public IActionResult Category(string seName) => Page<Category>(seName, "categoryId");

        public IActionResult Manufacturer(string seName) => Page<Manufacturer>(seName, "manufacturerId");
    }

    /// <summary>The shopping cart page with its order-summary zone: "Add to cart" from the product page, and the order placed from the cart.</summary>
    public class ShoppingCartController : BasePublicController
    {
        private readonly IShoppingCartService _shoppingCartService;
        private readonly IRepository<ShoppingCartItem> _cartItemRepository;
        private readonly IRepository<Product> _productRepository;
        private readonly IWorkContext _workContext;
        private readonly IStoreContext _storeContext;

        public ShoppingCartController(IShoppingCartService shoppingCartService, IRepository<ShoppingCartItem> cartItemRepository,
            IRepository<Product> productRepository, IWorkContext workContext, IStoreContext storeContext)
        {
            _shoppingCartService = shoppingCartService;
            _cartItemRepository = cartItemRepository;
            _productRepository = productRepository;
            _workContext = workContext;
            _storeContext = storeContext;
        }

        private async Task<IList<ShoppingCartItem>> GetCartAsync() =>
            await _shoppingCartService.GetShoppingCartAsync(await _workContext.GetCurrentCustomerAsync(), ShoppingCartType.ShoppingCart, (await _storeContext.GetCurrentStoreAsync()).Id);

        public async Task<IActionResult> Cart()
        {
            var lines = new List<(ShoppingCartItem Item, Product Product, decimal UnitPrice)>();
            foreach (var item in await GetCartAsync())
                lines.Add((item, await _productRepository.GetByIdAsync(item.ProductId), (await _shoppingCartService.GetUnitPriceAsync(item, true)).unitPrice));
            return View(lines);
        }

        [HttpPost]
        public async Task<IActionResult> AddProductToCart(int productId, int quantity = 1)
        {
            // Only published and not deleted are checked; nopCommerce's add-to-cart also checks
            // stock, quantity limits and the buy button, and shows warnings.
            if (await _productRepository.GetByIdAsync(productId) is not { Published: true, Deleted: false } || quantity < 1)
                return NotFound();
            if ((await GetCartAsync()).FirstOrDefault(i => i.ProductId == productId) is { } item)
            {
                item.Quantity += quantity;
                item.UpdatedOnUtc = DateTime.UtcNow;
                await _cartItemRepository.UpdateAsync(item);
            }
            else
                await _cartItemRepository.InsertAsync(new ShoppingCartItem
                {
                    StoreId = (await _storeContext.GetCurrentStoreAsync()).Id, ShoppingCartType = ShoppingCartType.ShoppingCart,
                    CustomerId = (await _workContext.GetCurrentCustomerAsync()).Id, ProductId = productId, Quantity = quantity,
                    CreatedOnUtc = DateTime.UtcNow, UpdatedOnUtc = DateTime.UtcNow
                });
            return RedirectToRoute("ShoppingCart");
        }

        /// <summary>Places the order from the cart (order, order items, the order-placed event) and empties the cart.</summary>
        [HttpPost]
        public async Task<IActionResult> PlaceOrder([FromServices] IRepository<Order> orderRepository, [FromServices] IRepository<OrderItem> orderItemRepository,
            [FromServices] IEventPublisher eventPublisher)
        {
            var cart = await GetCartAsync();
            if (!cart.Any())
                return RedirectToRoute("ShoppingCart");
            var customer = await _workContext.GetCurrentCustomerAsync();
            var currency = await _workContext.GetWorkingCurrencyAsync();
            var items = new List<OrderItem>();
            foreach (var cartItem in cart)
            {
                var unitPrice = (await _shoppingCartService.GetUnitPriceAsync(cartItem, true)).unitPrice;
                // Inclusive and exclusive tax prices are the same here, and no tax, shipping,
                // discount or payment is applied and stock is not reduced, unlike nopCommerce's
                // order processing.
                items.Add(new OrderItem
                {
                    ProductId = cartItem.ProductId, Quantity = cartItem.Quantity, AttributesXml = cartItem.AttributesXml,
                    UnitPriceInclTax = unitPrice, UnitPriceExclTax = unitPrice, PriceInclTax = unitPrice * cartItem.Quantity, PriceExclTax = unitPrice * cartItem.Quantity
                });
            }
            var total = items.Sum(i => i.PriceExclTax);
            var order = new Order
            {
                OrderGuid = Guid.NewGuid(), StoreId = (await _storeContext.GetCurrentStoreAsync()).Id, CustomerId = customer.Id,
                PaymentStatus = PaymentStatus.Pending, BillingAddressId = customer.BillingAddressId ?? 0, ShippingAddressId = customer.ShippingAddressId,
                CustomerLanguageId = (await _workContext.GetWorkingLanguageAsync()).Id, CustomerTaxDisplayType = TaxDisplayType.ExcludingTax,
                CustomerCurrencyCode = currency.CurrencyCode, CurrencyRate = currency.Rate,
                OrderSubtotalInclTax = total, OrderSubtotalExclTax = total, OrderTotal = total, CreatedOnUtc = DateTime.UtcNow
            };
            await orderRepository.InsertAsync(order);
            order.CustomOrderNumber = order.Id.ToString();
            await orderRepository.UpdateAsync(order);
            foreach (var item in items)
            {
                item.OrderId = order.Id;
                await orderItemRepository.InsertAsync(item);
            }
            foreach (var cartItem in cart)
                await _cartItemRepository.DeleteAsync(cartItem);
            await eventPublisher.PublishAsync(new OrderPlacedEvent(order));
            return RedirectToRoute("CheckoutCompleted", new { orderId = order.Id });
        }
    }

    public class CheckoutController : BasePublicController
    {
        private readonly IOrderService _orderService;
        private readonly IWorkContext _workContext;

        public CheckoutController(IOrderService orderService, IWorkContext workContext)
        {
            _orderService = orderService;
            _workContext = workContext;
        }

        public async Task<IActionResult> Completed(int orderId)
        {
            var order = await _orderService.GetOrderByIdAsync(orderId);
            if (order == null || order.Deleted || order.CustomerId != (await _workContext.GetCurrentCustomerAsync()).Id)
                return RedirectToRoute("Homepage");
            return View(new CheckoutCompletedModel { OrderId = order.Id, CustomOrderNumber = order.CustomOrderNumber });
        }
    }

    /// <summary>The registration page: a registered customer and the customer-registered event; the request stays the administrator's.</summary>
    public class CustomerController : BasePublicController
    {
        public IActionResult Register() => View();

        [HttpPost]
        public async Task<IActionResult> Register(string email, string firstName, string lastName, [FromServices] ICustomerService customerService,
            [FromServices] IRepository<Customer> customerRepository, [FromServices] IRepository<CustomerCustomerRoleMapping> mappingRepository,
            [FromServices] IStoreContext storeContext, [FromServices] IEventPublisher eventPublisher)
        {
            if (string.IsNullOrWhiteSpace(email) || await customerService.GetCustomerByEmailAsync(email) != null)
            {
                ViewBag.Result = "The e-mail is empty or already registered.";
                return View();
            }
            // A new customer row is made without a password; nopCommerce registers the current
            // guest customer through its registration service and signs them in.
            var customer = new Customer
            {
                CustomerGuid = Guid.NewGuid(), Email = email.Trim(), Username = email.Trim(), FirstName = firstName, LastName = lastName, Active = true,
                RegisteredInStoreId = (await storeContext.GetCurrentStoreAsync()).Id, CreatedOnUtc = DateTime.UtcNow
            };
            await customerRepository.InsertAsync(customer);
            await mappingRepository.InsertAsync(new CustomerCustomerRoleMapping
            {
                CustomerId = customer.Id, CustomerRoleId = (await customerService.GetCustomerRoleBySystemNameAsync(NopCustomerDefaults.RegisteredRoleName)).Id
            });
            await eventPublisher.PublishAsync(new CustomerRegisteredEvent(customer));
            ViewBag.Result = "Your registration completed.";
            return View();
        }
    }

    public class OrderController : BasePublicController
    {
        private readonly IOrderService _orderService;
        private readonly IWorkContext _workContext;

        public OrderController(IOrderService orderService, IWorkContext workContext)
        {
            _orderService = orderService;
            _workContext = workContext;
        }

        public async Task<IActionResult> Details(int orderId)
        {
            var order = await _orderService.GetOrderByIdAsync(orderId);
            if (order == null || order.Deleted || order.CustomerId != (await _workContext.GetCurrentCustomerAsync()).Id)
                return NotFound();
            ViewBag.Items = await _orderService.GetOrderItemsAsync(order.Id);
            return View(order);
        }
    }
}
