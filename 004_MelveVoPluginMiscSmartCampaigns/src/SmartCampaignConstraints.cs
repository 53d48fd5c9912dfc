/*
 * Shared constants for the plugin: scheduled task names, the unsubscribe route and URL, HTML row
 * templates for e-mail tables, admin view and resource keys, a permission alias, status message
 * formats and license status codes.
 */
namespace MelveVo.Plugin.Misc.SmartCampaigns;

public static class SmartCampaignDefaults
{
    public const string TaskType = "MelveVo.Plugin.Misc.SmartCampaigns.SmartCampaignTask";
    /// <summary>
    /// Same task type as TaskType, but assembly-qualified with the plugin assembly name after the
    /// comma.
    /// </summary>
    public const string OldTaskType = "MelveVo.Plugin.Misc.SmartCampaigns.SmartCampaignTask, MelveVo.Plugin.Misc.SmartCampaigns";
    public const string TaskName = "Smart Campaign";
    /// <summary>
    /// Matches the 25-recipient limit stated in the trial message below.
    /// </summary>
    public const int MaxEmails = 25;
    public const string SystemName = "MelveVoSmartCampaigns";
    public const string UnsubscribeRouteName = "MelveVo.Plugin.Misc.SmartCampaigns.Unsubscriber";
    /// <summary>
    /// The {email} segment is a route parameter; the unsubscribe controller action takes a
    /// parameter of that name and hex-decodes it.
    /// </summary>
    public const string UnsubscribeUrl = "smartcampaignunsubscriber/unsubscribe/{email}";
    public const string RecoveryOrderUrl = "cart";
    /// <summary>One row of the product tables in the e-mails; the placeholders are filled per product.</summary>
    public const string TableCssClass = "<tr><td><img src=\"%Product(s)Picture%\" alt=\"\" /></td><td><a href=\"%Product(s)Link%\">%Product(s)Name%</a></td><td>%Product(s)Price%</td></tr>";
    /// <summary>One row of the order item tables in the e-mails.</summary>
    public const string OrderItemRowTemplate = "<tr><td>%Order.ProductName%<br />%Product.Attributes%</td><td>%Order.ProductQuantity%</td><td>%Order.ProductPrice(incl-tax)%</td></tr>";
    /// <summary>One row of the cart and wishlist tables in the e-mails.</summary>
    public const string CartRowTemplate = "<tr><td>%ShoppingCart.ProductName% %ShoppingCart.ProductAttributes%</td><td>%ShoppingCart.Quantity%</td><td>%ShoppingCart.UnitPrice%</td></tr>";
}

public static class PLUGIN
{
    /// <summary>
    /// Absolute, app-relative folder for the plugin's admin views, ending in a slash so a file name
    /// can be appended directly.
    /// </summary>
    public const string VIEW_PATH = "~/Plugins/MelveVoSmartCampaigns/Views/Admin/";
}

public static class PAGE
{
    public const string SETTINGS = "Configure";
}

public static class RES
{
    public const string SAVED = "Admin.Plugins.Saved";
}

public static class Defaults
{
    /// <summary>
    /// An alias of the same route name, so both names always stay equal.
    /// </summary>
    public const string UnsubscribeActionRouteName = SmartCampaignDefaults.UnsubscribeRouteName;
}

public static class SmartCampaignPermissionProvider
{
    /// <summary>
    /// No new permission is added; plugin management uses the platform's standard campaign create
    /// and edit permission.
    /// </summary>
    public const string ManagePlugin = Nop.Services.Security.StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT;
}

public static class DisplayMessages
{
    /// <summary>
    /// Composite format strings: {0} is the store and {1} the count for one store; the total
    /// message takes only {0}.
    /// </summary>
    public const string _CampaignToStore = "Store '{0}': {1} e-mail(s) queued.";
    public const string _CampaignQueued = "{0} e-mail(s) queued in total.";
    public const string _FreeVersionOneStoreOnly = "Trial version: each run sends to at most 25 recipients per store.";
}

public static class TestDataHelper
{
    /// <summary>The generic attribute that holds the date of the last daily run.</summary>
    public static string GetLastRun() => "SmartCampaign.DateOfLastRun";
}

/// <summary>
/// Unregistered is 0 and Registered is 1. Expired is pinned to 3, so no member has the value 2, and
/// BadProof through TrialExpired take 4 to 8.
/// </summary>
public enum LicenseStatus
{
    Unregistered,
    Registered,
    Expired = 3,
    BadProof,
    BadSerialNumber,
    Development,
    ContactToSupport,
    TrialExpired
}
