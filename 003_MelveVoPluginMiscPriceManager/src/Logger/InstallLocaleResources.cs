using System.Linq;
using Nop.Core.Data;
using Nop.Core.Domain.Localization;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.PriceManager.Logger
{
    /// <summary>
    /// The locale installer of part 002 (Logger/InstallLocaleResources.cs), read with this part's PluginLog
    /// </summary>
    public class InstallLocaleResources : MelveVo.Plugin.Misc.SocialWidget.Logger.InstallLocaleResources
    {
        public InstallLocaleResources(string languageCulture, bool updateresources = false) : base(languageCulture, updateresources)
        {
        }

        /// <summary>
        /// Deletes the resources whose names start with the prefix
        /// </summary>
        public void UnInstall(string prefix)
        {
            var repository = EngineContext.Current.Resolve<IRepository<LocaleStringResource>>();
            foreach (var resource in repository.Table.Where(r => r.ResourceName.StartsWith(prefix)).ToList())
                repository.Delete(resource);
        }
    }
}
