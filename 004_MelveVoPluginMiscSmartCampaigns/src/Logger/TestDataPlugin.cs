using System.Text;
using Nop.Core;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Logger;

/// <summary>
/// The plugin's licence state. This build holds no key and reaches no licence server,
/// so the plugin is unregistered and runs in trial mode.
/// </summary>
public class TestDataPlugin
{
    private readonly ILocalizationService _localizationService;
    private readonly IStoreContext _storeContext;
    private readonly List<string> _errors = new();
    private readonly StringBuilder _debug = new();

    public TestDataPlugin(ILocalizationService localizationService, IStoreContext storeContext)
    {
        _localizationService = localizationService;
        _storeContext = storeContext;
    }

    public Task<LicenseStatus> GetLicenseStatusAsync() => Task.FromResult(LicenseStatus.Unregistered);

    public async Task<string> GetMessageAboutLicenceAsync() =>
        await GetLicenseStatusAsync() == LicenseStatus.Registered
            ? string.Empty
            : await _localizationService.GetResourceAsync("MelveVo.Plugin.Misc.SmartCampaigns.Unregistered");

    public async Task<string> GetStoreUrlAsync() => (await _storeContext.GetCurrentStoreAsync()).Url;

    /// <summary>No trial period was granted by a licence server.</summary>
    public string GetTrialPeriodEnd() => string.Empty;

    public Task RefreshRegisterAsync()
    {
        _errors.Clear();
        _debug.Clear();
        return Task.CompletedTask;
    }

    /// <summary>Asks the licence server for more trial days: there is none to ask, so it is refused.</summary>
    public async Task<bool> RenewTrialPeriodAsync()
    {
        _debug.AppendLine($"{DateTime.UtcNow:u} trial renewal: no licence server");
        _errors.Add(await _localizationService.GetResourceAsync("MelveVo.Plugin.Misc.SmartCampaigns.TrialNotRenewed"));
        return false;
    }

    public string GetDebug() => _debug.ToString();

    public bool HasErrors() => _errors.Count > 0;

    public IEnumerable<string> GetErrors() => _errors;
}
