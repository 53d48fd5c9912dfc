// Host stand-in: permissions and admin notifications, written from the parts' callers.
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Services.Customers;

namespace Nop.Services.Security
{
    public class PermissionRecord
    {
        public string Name { get; set; }
        public string SystemName { get; set; }
        public string Category { get; set; }
    }

    public static class StandardPermissionProvider
    {
        public static readonly PermissionRecord AccessAdminPanel = new() { Name = "Access admin area", SystemName = "AccessAdminPanel", Category = "Standard" };
        public static readonly PermissionRecord DisplayPrices = new() { Name = "Display prices", SystemName = "DisplayPrices", Category = "PublicStore" };
        public static readonly PermissionRecord ManageOrders = new() { Name = "Manage orders", SystemName = "ManageOrders", Category = "Orders" };
        public static readonly PermissionRecord ManageSettings = new() { Name = "Manage settings", SystemName = "ManageSettings", Category = "Configuration" };
        public static readonly PermissionRecord ManageCustomers = new() { Name = "Manage customers", SystemName = "ManageCustomers", Category = "Customers" };
        public static readonly PermissionRecord ManageCategories = new() { Name = "Manage categories", SystemName = "ManageCategories", Category = "Catalog" };
        public static readonly PermissionRecord ManageProducts = new() { Name = "Manage products", SystemName = "ManageProducts", Category = "Catalog" };
    }

    public interface IPermissionService
    {
        Task<bool> AuthorizeAsync(PermissionRecord permission);
        bool Authorize(PermissionRecord permission) => AuthorizeAsync(permission).GetAwaiter().GetResult();

        /// <summary>A part's permissions: the stand-in grants every permission to the administrators, the defaults the parts name.</summary>
        void InstallPermissions(IPermissionProvider permissionProvider) { }

        /// <summary>
        /// Empty here; nopCommerce removes the provider's permission records on uninstall.
        /// </summary>
        void UninstallPermissions(IPermissionProvider permissionProvider) { }
        Task<bool> AuthorizeAsync(string permissionSystemName) => AuthorizeAsync(new PermissionRecord { SystemName = permissionSystemName });
    }

    /// <summary>Grants every permission to the administrators and none to anyone else.</summary>
    public class PermissionService : IPermissionService
    {
        private readonly IWorkContext _workContext;
        private readonly ICustomerService _customerService;

        public PermissionService(IWorkContext workContext, ICustomerService customerService)
        {
            _workContext = workContext;
            _customerService = customerService;
        }

        /// <summary>
        /// The permission asked for is ignored. Any non-null record is granted exactly when the
        /// current customer is in an active administrators role, whereas nopCommerce checks the
        /// roles mapped to that permission record.
        /// </summary>
        public async Task<bool> AuthorizeAsync(PermissionRecord permission) =>
            permission != null && await _customerService.IsInCustomerRoleAsync(await _workContext.GetCurrentCustomerAsync(), NopCustomerDefaults.AdministratorsRoleName);
    }
}

namespace Nop.Services.Messages
{
    public enum NotifyType
    {
        Success,
        Error
    }

    public class NotifyData
    {
        public NotifyType Type { get; set; }
        public string Message { get; set; }
        public bool Encode { get; set; }
    }

    public interface INotificationService
    {
        void SuccessNotification(string message, bool encode = true);
        void ErrorNotification(string message, bool encode = true);
    }

    /// <summary>Keeps the messages in TempData until the next page shows them.</summary>
    public class NotificationService : INotificationService
    {
        public const string TempDataKey = "nop.notifications";

        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ITempDataDictionaryFactory _tempDataDictionaryFactory;

        public NotificationService(IHttpContextAccessor httpContextAccessor, ITempDataDictionaryFactory tempDataDictionaryFactory)
        {
            _httpContextAccessor = httpContextAccessor;
            _tempDataDictionaryFactory = tempDataDictionaryFactory;
        }

        private void Notify(NotifyType type, string message, bool encode)
        {
            var tempData = _tempDataDictionaryFactory.GetTempData(_httpContextAccessor.HttpContext);
            var messages = tempData.TryGetValue(TempDataKey, out var stored) && stored is string json
                ? JsonSerializer.Deserialize<List<NotifyData>>(json)
                : new List<NotifyData>();
            messages.Add(new NotifyData { Type = type, Message = message, Encode = encode });
            tempData[TempDataKey] = JsonSerializer.Serialize(messages);
        }

        public void SuccessNotification(string message, bool encode = true) => Notify(NotifyType.Success, message, encode);

        public void ErrorNotification(string message, bool encode = true) => Notify(NotifyType.Error, message, encode);
    }
}
