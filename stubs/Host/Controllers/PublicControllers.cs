// Host stand-in: the public pages the parts plug into (home, catalog pages, checkout completed, order details).
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Seo;
using Nop.Data;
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

    /// <summary>The shopping cart page, as far as it renders its order-summary zone.</summary>
    public class ShoppingCartController : BasePublicController
    {
        public IActionResult Cart() => View();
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
