// Host stand-in: the admin pages the parts plug into (dashboard with the menu, plugin list, system warnings, store scope, discounts, order edit).
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Data;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Services.Common;
using Nop.Services.Events;
using Nop.Services.Plugins;
using Nop.Web.Areas.Admin.Models.Common;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Infrastructure.Extensions;

namespace Nop.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// No permission is checked in these admin controllers, unlike nopCommerce's admin actions,
    /// which check the current customer's permissions.
    /// </summary>
    public class HomeController : BaseAdminController
    {
        public IActionResult Index() => View();
    }

    public class PluginController : BaseAdminController
    {
        public IActionResult List() => View(PluginService.Descriptors);

        private static PluginDescriptor Find(string systemName) =>
            PluginService.Descriptors.FirstOrDefault(d => d.SystemName == systemName);

        [HttpPost]
        public async Task<IActionResult> Install(string systemName)
        {
            // The plugin is installed at once; nopCommerce only marks it for install and applies
            // the change when the application restarts.
            if (Find(systemName) is { Installed: false } descriptor)
                await NopHostExtensions.InstallPluginAsync(descriptor, HttpContext.RequestServices);
            return RedirectToAction(nameof(List));
        }

        [HttpPost]
        public async Task<IActionResult> Uninstall(string systemName)
        {
            if (Find(systemName) is { Installed: true } descriptor)
                await NopHostExtensions.UninstallPluginAsync(descriptor);
            return RedirectToAction(nameof(List));
        }
    }

    /// <summary>The edit pages of products, categories, manufacturers and customers, as far as they render the admin widget zones and tab strip.</summary>
    public class ProductController : BaseAdminController
    {
        public IActionResult Edit(int id, [FromServices] IRepository<Product> repository) =>
            repository.Table.FirstOrDefault(p => p.Id == id) is { } product
                ? View("~/Areas/Admin/Views/Catalog/Edit.cshtml", new ProductModel { Id = product.Id, Name = product.Name, Price = product.Price, Published = product.Published, StockQuantity = product.StockQuantity })
                : NotFound();

        /// <summary>Saves the stock quantity, refusing one that is no whole number; a change is written to the stock-quantity history.</summary>
        [HttpPost]
        public async Task<IActionResult> Edit(int id, int stockQuantity, [FromServices] IRepository<Product> repository, [FromServices] IRepository<StockQuantityHistory> history)
        {
            // Only the stock quantity is taken from the form; nopCommerce's product edit saves the
            // whole product model.
            if (repository.Table.FirstOrDefault(p => p.Id == id) is not { } product)
                return NotFound();
            if (!ModelState.IsValid)
                return Edit(id, repository);
            if (product.StockQuantity != stockQuantity)
            {
                await history.InsertAsync(new StockQuantityHistory { ProductId = id, QuantityAdjustment = stockQuantity - product.StockQuantity, StockQuantity = stockQuantity, CreatedOnUtc = DateTime.UtcNow });
                product.StockQuantity = stockQuantity;
                await repository.UpdateAsync(product);
            }
            return RedirectToAction(nameof(Edit), new { id });
        }
    }

    /// <summary>The shop's discounts: list, edit (name, percentage, dates; a missing name or a value that doesn't parse is refused) and delete, raising the discount's entity events.</summary>
    public class DiscountController : BaseAdminController
    {
        private readonly IRepository<Discount> _repository;

        public DiscountController(IRepository<Discount> repository) => _repository = repository;

        public IActionResult List() => View(_repository.Table.ToList());

        public IActionResult Edit(int id) => _repository.Table.FirstOrDefault(d => d.Id == id) is { } discount ? View(discount) : NotFound();

        [HttpPost]
        public async Task<IActionResult> Edit(Discount model)
        {
            if (_repository.Table.FirstOrDefault(d => d.Id == model.Id) is not { } discount)
                return NotFound();
            if (string.IsNullOrWhiteSpace(model.Name))
                ModelState.AddModelError(nameof(model.Name), "Enter the name.");
            if (!ModelState.IsValid)
                return View(model);
            (discount.Name, discount.DiscountPercentage, discount.StartDateUtc, discount.EndDateUtc) = (model.Name, model.DiscountPercentage, model.StartDateUtc, model.EndDateUtc);
            await _repository.UpdateAsync(discount);
            return RedirectToAction(nameof(List));
        }

        [HttpPost]
        public async Task<IActionResult> Delete(int id)
        {
            if (_repository.Table.FirstOrDefault(d => d.Id == id) is { } discount)
                await _repository.DeleteAsync(discount);
            return RedirectToAction(nameof(List));
        }
    }

    public class CategoryController : BaseAdminController
    {
        public IActionResult Edit(int id, [FromServices] IRepository<Category> repository) =>
            repository.Table.FirstOrDefault(c => c.Id == id) is { } category
                ? View("~/Areas/Admin/Views/Catalog/Edit.cshtml", new CategoryModel { Id = category.Id, Name = category.Name })
                : NotFound();
    }

    public class ManufacturerController : BaseAdminController
    {
        public IActionResult Edit(int id, [FromServices] IRepository<Manufacturer> repository) =>
            repository.Table.FirstOrDefault(m => m.Id == id) is { } manufacturer
                ? View("~/Areas/Admin/Views/Catalog/Edit.cshtml", new ManufacturerModel { Id = manufacturer.Id, Name = manufacturer.Name })
                : NotFound();
    }

    public class CustomerController : BaseAdminController
    {
        public IActionResult Edit(int id, [FromServices] IRepository<Nop.Core.Domain.Customers.Customer> repository) =>
            repository.Table.FirstOrDefault(c => c.Id == id) is { } customer
                ? View("~/Areas/Admin/Views/Catalog/Edit.cshtml", new Nop.Web.Areas.Admin.Models.Customers.CustomerModel { Id = customer.Id, Email = customer.Email })
                : NotFound();
    }

    public class CommonController : BaseAdminController
    {
        private readonly IEventPublisher _eventPublisher;

        public CommonController(IEventPublisher eventPublisher) => _eventPublisher = eventPublisher;

        public async Task<IActionResult> Warnings()
        {
            var warnings = new SystemWarningCreatedEvent();
            await _eventPublisher.PublishAsync(warnings);
            return View(warnings.SystemWarnings);
        }
    }

    /// <summary>The schedule-task list; "Run now" runs a task at once, as the host's task runner would.</summary>
    public class ScheduleTaskController : BaseAdminController
    {
        private readonly Nop.Services.ScheduleTasks.IScheduleTaskService _scheduleTaskService;
        private readonly Nop.Core.Infrastructure.ITypeFinder _typeFinder;

        public ScheduleTaskController(Nop.Services.ScheduleTasks.IScheduleTaskService scheduleTaskService, Nop.Core.Infrastructure.ITypeFinder typeFinder)
        {
            _scheduleTaskService = scheduleTaskService;
            _typeFinder = typeFinder;
        }

        public async Task<IActionResult> List() => View(await _scheduleTaskService.GetAllTasksAsync(true));

        [HttpPost]
        public async Task<IActionResult> RunNow(int id)
        {
            var task = await _scheduleTaskService.GetTaskByIdAsync(id);
            var typeName = task?.Type?.Split(',')[0].Trim();
            var type = _typeFinder.FindClassesOfType<Nop.Services.ScheduleTasks.IScheduleTask>().FirstOrDefault(t => t.FullName == typeName);
            if (type != null)
            {
                task.LastStartUtc = DateTime.UtcNow;
                // A failing task's exception ends the request and no times are saved;
                // nopCommerce's task runner catches and logs the failure.
                await ((Nop.Services.ScheduleTasks.IScheduleTask)Microsoft.Extensions.DependencyInjection.ActivatorUtilities.CreateInstance(HttpContext.RequestServices, type)).ExecuteAsync();
                task.LastEndUtc = task.LastSuccessUtc = DateTime.UtcNow;
                await _scheduleTaskService.UpdateTaskAsync(task);
            }
            return RedirectToAction(nameof(List));
        }
    }

    public class SettingController : BaseAdminController
    {
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly IWorkContext _workContext;

        public SettingController(IGenericAttributeService genericAttributeService, IWorkContext workContext)
        {
            _genericAttributeService = genericAttributeService;
            _workContext = workContext;
        }

        [HttpPost]
        public async Task<IActionResult> ChangeStoreScopeConfiguration(int storeId, string returnUrl = "")
        {
            // Any storeId is saved; nopCommerce saves the scope only for zero or an existing
            // store.
            await _genericAttributeService.SaveAttributeAsync<Customer, int>((await _workContext.GetCurrentCustomerAsync()).Id, WebStoreContext.StoreScopeAttribute, storeId);
            return Url.IsLocalUrl(returnUrl) ? Redirect(returnUrl) : RedirectToAction("Index", "Home");
        }
    }

    /// <summary>The order edit page: mark as paid, change the status, ship and deliver, each raising the host's order or shipment event.</summary>
    public class OrderController : BaseAdminController
    {
        private readonly IRepository<Nop.Core.Domain.Orders.Order> _orderRepository;
        private readonly IRepository<Nop.Core.Domain.Shipping.Shipment> _shipmentRepository;
        private readonly IEventPublisher _eventPublisher;

        public OrderController(IRepository<Nop.Core.Domain.Orders.Order> orderRepository, IRepository<Nop.Core.Domain.Shipping.Shipment> shipmentRepository,
            IEventPublisher eventPublisher)
        {
            _orderRepository = orderRepository;
            _shipmentRepository = shipmentRepository;
            _eventPublisher = eventPublisher;
        }

        public async Task<IActionResult> Edit(int id, [FromServices] Nop.Services.Orders.IOrderService orderService)
        {
            var order = await orderService.GetOrderByIdAsync(id);
            if (order == null || order.Deleted)
                return NotFound();
            ViewBag.Items = await orderService.GetOrderItemsAsync(order.Id);
            ViewBag.Shipments = _shipmentRepository.Table.Where(s => s.OrderId == order.Id).OrderBy(s => s.Id).ToList();
            return View(order);
        }

        [HttpPost]
        public async Task<IActionResult> MarkAsPaid(int id)
        {
            if (await _orderRepository.GetByIdAsync(id) is { PaymentStatus: not Nop.Core.Domain.Payments.PaymentStatus.Paid } order)
            {
                // Only the payment status changes; nopCommerce's order processing also records the
                // paid date and an order note.
                order.PaymentStatus = Nop.Core.Domain.Payments.PaymentStatus.Paid;
                await _orderRepository.UpdateAsync(order);
                await _eventPublisher.PublishAsync(new Nop.Core.Domain.Orders.OrderPaidEvent(order));
            }
            return RedirectToAction(nameof(Edit), new { id });
        }

        [HttpPost]
        public async Task<IActionResult> ChangeOrderStatus(int id, Nop.Core.Domain.Orders.OrderStatus orderStatus)
        {
            if (await _orderRepository.GetByIdAsync(id) is { } order && order.OrderStatus != orderStatus)
            {
                var previousOrderStatus = order.OrderStatus;
                order.OrderStatus = orderStatus;
                await _orderRepository.UpdateAsync(order);
                await _eventPublisher.PublishAsync(new Nop.Core.Domain.Orders.OrderStatusChangedEvent(order, previousOrderStatus));
            }
            return RedirectToAction(nameof(Edit), new { id });
        }

        [HttpPost]
        public async Task<IActionResult> Ship(int id)
        {
            if (await _orderRepository.GetByIdAsync(id) is { ShippingStatus: Nop.Core.Domain.Shipping.ShippingStatus.NotYetShipped } order)
            {
                // The shipment gets no items and no shipped date, and no shipment-sent event is
                // raised, unlike nopCommerce's order processing.
                await _shipmentRepository.InsertAsync(new Nop.Core.Domain.Shipping.Shipment { OrderId = order.Id, CreatedOnUtc = DateTime.UtcNow });
                order.ShippingStatus = Nop.Core.Domain.Shipping.ShippingStatus.Shipped;
                await _orderRepository.UpdateAsync(order);
            }
            return RedirectToAction(nameof(Edit), new { id });
        }

        [HttpPost]
        public async Task<IActionResult> Deliver(int shipmentId)
        {
            var shipment = await _shipmentRepository.GetByIdAsync(shipmentId);
            if (shipment == null)
                return NotFound();
            if (shipment.DeliveryDateUtc == null)
            {
                shipment.DeliveryDateUtc = DateTime.UtcNow;
                await _shipmentRepository.UpdateAsync(shipment);
                var order = await _orderRepository.GetByIdAsync(shipment.OrderId);
                order.ShippingStatus = Nop.Core.Domain.Shipping.ShippingStatus.Delivered;
                await _orderRepository.UpdateAsync(order);
                await _eventPublisher.PublishAsync(new Nop.Core.Domain.Shipping.ShipmentDeliveredEvent(shipment));
            }
            return RedirectToAction(nameof(Edit), new { id = shipment.OrderId });
        }
    }
}
