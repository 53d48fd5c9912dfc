using Nop.Services.Security;

namespace MelveVo.Plugin.Misc.CustomerRequests.Infrastructure;

/// <summary>
/// The permission of the customer request screens in the admin menu
/// </summary>
public static class CustomerRequestManagementPermissionProvider
{
    public static readonly PermissionRecord ManageCustomerRequests = new()
    {
        Name = "Admin area. Manage customer requests",
        SystemName = "ManageCustomerRequests",
        Category = "Orders"
    };
}
