// Host stand-in: plugins, their descriptors and the kinds the parts implement, written from the parts' callers.
using System.Reflection;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.ViewComponents;
using Nop.Core.Infrastructure;

namespace Nop.Services.Plugins
{
    public enum LoadPluginsMode
    {
        All,
        InstalledOnly,
        NotInstalledOnly
    }

    /// <summary>A plugin as its plugin.json describes it.</summary>
    public class PluginDescriptor
    {
        public string Group { get; set; }
        public string FriendlyName { get; set; }
        public string SystemName { get; set; }
        public string Version { get; set; }
        public string Author { get; set; }
        public int DisplayOrder { get; set; }
        public string FileName { get; set; }
        public string Description { get; set; }

        public bool Installed { get; set; }
        public Assembly Assembly { get; set; }
        public Type PluginType { get; set; }

        public T Instance<T>() where T : class, IPlugin
        {
            // Resolve here needs the plugin type to be registered with the container, whereas
            // nopCommerce creates the instance with ResolveUnregistered.
            var plugin = (IPlugin)EngineContext.Current.Resolve(PluginType);
            plugin.PluginDescriptor = this;
            return plugin as T;
        }
    }

    public interface IPlugin
    {
        PluginDescriptor PluginDescriptor { get; set; }
        string GetConfigurationPageUrl();
        Task InstallAsync();
        Task UninstallAsync();
        Task UpdateAsync(string currentVersion, string targetVersion);
    }

    /// <summary>Base of the parts' plugin classes: the host calls the async forms, which run the sync ones by default.</summary>
    public abstract class BasePlugin : IPlugin
    {
        public virtual PluginDescriptor PluginDescriptor { get; set; }

        public virtual string GetConfigurationPageUrl() => null;

        public virtual void Install() { }

        public virtual void Uninstall() { }

        public virtual void Update(string currentVersion, string targetVersion) { }

        public virtual Task InstallAsync()
        {
            Install();
            return Task.CompletedTask;
        }

        public virtual Task UninstallAsync()
        {
            Uninstall();
            return Task.CompletedTask;
        }

        public virtual Task UpdateAsync(string currentVersion, string targetVersion)
        {
            Update(currentVersion, targetVersion);
            return Task.CompletedTask;
        }
    }

    public interface IPluginService
    {
        PluginDescriptor GetPluginDescriptorBySystemName<TPlugin>(string systemName, LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly) where TPlugin : class, IPlugin;
        Task<PluginDescriptor> GetPluginDescriptorBySystemNameAsync<TPlugin>(string systemName, LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly) where TPlugin : class, IPlugin =>
            Task.FromResult(GetPluginDescriptorBySystemName<TPlugin>(systemName, loadMode));
        IList<TPlugin> GetPlugins<TPlugin>(LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly) where TPlugin : class, IPlugin;
    }

    /// <summary>Reads the plugins from Plugins/*/plugin.json and keeps which are installed beside the database.</summary>
    public class PluginService : IPluginService
    {
        private static List<PluginDescriptor> _descriptors = new();

        public static string InstalledPluginsFile { get; set; }

        public static IReadOnlyList<PluginDescriptor> Descriptors => _descriptors;

        public static void LoadDescriptors(string pluginsDirectory)
        {
            var installed = LoadInstalled();
            _descriptors = new List<PluginDescriptor>();
            if (!System.IO.Directory.Exists(pluginsDirectory))
                return;
            foreach (var file in System.IO.Directory.GetFiles(pluginsDirectory, "plugin.json", SearchOption.AllDirectories).OrderBy(f => f))
            {
                var descriptor = JsonSerializer.Deserialize<PluginDescriptor>(File.ReadAllText(file));
                descriptor.Assembly = Assembly.Load(Path.GetFileNameWithoutExtension(descriptor.FileName));
                descriptor.PluginType = descriptor.Assembly.GetTypes().First(t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsAbstract);
                descriptor.Installed = installed.GetValueOrDefault(descriptor.SystemName) != null;
                _descriptors.Add(descriptor);
            }
        }

        /// <summary>System names of the recorded plugins with the version they were installed or updated at; null for one uninstalled.</summary>
        public static Dictionary<string, string> LoadInstalled() =>
            File.Exists(InstalledPluginsFile)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(InstalledPluginsFile))
                : new Dictionary<string, string>();

        public static void SaveInstalled(PluginDescriptor descriptor, bool installed)
        {
            var record = LoadInstalled();
            record[descriptor.SystemName] = installed ? descriptor.Version : null;
            descriptor.Installed = installed;
            File.WriteAllText(InstalledPluginsFile, JsonSerializer.Serialize(record));
        }

        private static bool Matches(PluginDescriptor descriptor, LoadPluginsMode loadMode) => loadMode switch
        {
            LoadPluginsMode.InstalledOnly => descriptor.Installed,
            LoadPluginsMode.NotInstalledOnly => !descriptor.Installed,
            _ => true
        };

        public PluginDescriptor GetPluginDescriptorBySystemName<TPlugin>(string systemName, LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly) where TPlugin : class, IPlugin =>
            _descriptors.FirstOrDefault(d => d.SystemName.Equals(systemName, StringComparison.InvariantCultureIgnoreCase) &&
                                             Matches(d, loadMode) && typeof(TPlugin).IsAssignableFrom(d.PluginType));

        public IList<TPlugin> GetPlugins<TPlugin>(LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly) where TPlugin : class, IPlugin =>
            _descriptors.Where(d => Matches(d, loadMode) && typeof(TPlugin).IsAssignableFrom(d.PluginType))
                .OrderBy(d => d.DisplayOrder).Select(d => d.Instance<TPlugin>()).ToList();
    }
}

namespace Nop.Services.Common
{
    public interface IMiscPlugin : Nop.Services.Plugins.IPlugin { }
}

namespace Nop.Services.Cms
{
    /// <summary>A plugin that shows view components in widget zones; a part implements whichever forms it has.</summary>
    public interface IWidgetPlugin : Nop.Services.Plugins.IPlugin
    {
        /// <summary>
        /// Unlike nopCommerce, where these are plain interface members that each widget plugin
        /// implements, this stub gives them bodies. HideInWidgetList defaults to false, and within
        /// each sync/async or name/type pair each member calls the other, so a part overrides one
        /// member of each pair.
        /// </summary>
        bool HideInWidgetList => false;

        IList<string> GetWidgetZones() => GetWidgetZonesAsync().GetAwaiter().GetResult();

        Task<IList<string>> GetWidgetZonesAsync() => Task.FromResult(GetWidgetZones());

        string GetWidgetViewComponentName(string widgetZone) =>
            ViewComponentConventions.GetComponentName(GetWidgetViewComponent(widgetZone).GetTypeInfo());

        Type GetWidgetViewComponent(string widgetZone)
        {
            var name = GetWidgetViewComponentName(widgetZone);
            return GetType().Assembly.GetTypes().FirstOrDefault(t => ViewComponentConventions.IsComponent(t.GetTypeInfo()) &&
                ViewComponentConventions.GetComponentName(t.GetTypeInfo()) == name);
        }
    }
}

