using System.Xml.Linq;
using Nop.Core.Domain.Localization;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.ShareYourOrder.Logger
{
    /// <summary>
    /// Adds the plugin's locale resources (the file PluginLog.ResourceUri names) to every language, and removes them
    /// </summary>
    public class InstallLocaleResources
    {
        private readonly bool _updateresources;

        /// <summary>
        /// The instance form older callers use; the resources are always the part's own file
        /// </summary>
        public InstallLocaleResources(string resourcesPath, bool updateresources) => _updateresources = updateresources;

        /// <summary>
        /// Adds the missing resources; overwrites the others' texts when updateresources
        /// </summary>
        public void Update() => SaveAsync(_updateresources).GetAwaiter().GetResult();

        private static IDictionary<string, string> LoadResources(string resourceUri)
        {
            var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
            var document = XDocument.Parse(fileProvider.ReadAllText(fileProvider.MapPath(resourceUri), System.Text.Encoding.UTF8));
            return document.Root.Elements("Resource").ToDictionary(r => (string)r.Attribute("Name"), r => r.Value);
        }

        /// <summary>
        /// Adds the resources, overwriting their texts
        /// </summary>
        public static Task InstallAsync() => SaveAsync(true);

        /// <summary>
        /// Adds the resources that are missing
        /// </summary>
        public static Task UpdateAsync() => SaveAsync(false);

        private static async Task SaveAsync(bool overwrite)
        {
            var repository = EngineContext.Current.Resolve<IRepository<LocaleStringResource>>();
            var languages = await EngineContext.Current.Resolve<ILanguageService>().GetAllLanguagesAsync(true);
            foreach (var (name, value) in LoadResources(PluginLog.ResourceUri))
                foreach (var language in languages)
                {
                    var resource = repository.Table.FirstOrDefault(r => r.LanguageId == language.Id && r.ResourceName == name);
                    if (resource == null)
                        await repository.InsertAsync(new LocaleStringResource { LanguageId = language.Id, ResourceName = name, ResourceValue = value });
                    else if (overwrite && resource.ResourceValue != value)
                    {
                        resource.ResourceValue = value;
                        await repository.UpdateAsync(resource);
                    }
                }
        }

        /// <summary>
        /// Removes every resource the part's file names (the callers' argument names the same resources)
        /// </summary>
        public static async Task UnInstallAsync(string resources)
        {
            var repository = EngineContext.Current.Resolve<IRepository<LocaleStringResource>>();
            var names = LoadResources(PluginLog.ResourceUri).Keys.ToList();
            foreach (var resource in repository.Table.Where(r => names.Contains(r.ResourceName)).ToList())
                await repository.DeleteAsync(resource);
        }
    }
}
