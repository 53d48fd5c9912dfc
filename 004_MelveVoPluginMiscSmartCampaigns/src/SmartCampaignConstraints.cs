namespace MelveVo.Plugin.Misc.SmartCampaigns;

public static class SmartCampaignDefaults
{
    public const string TaskType = "MelveVo.Plugin.Misc.SmartCampaigns.SmartCampaignTask";
    public const string OldTaskType = "MelveVo.Plugin.Misc.SmartCampaigns.SmartCampaignTask, MelveVo.Plugin.Misc.SmartCampaigns";
    public const string TaskName = "Smart Campaign";
    public const int MaxEmails = 25;
}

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
