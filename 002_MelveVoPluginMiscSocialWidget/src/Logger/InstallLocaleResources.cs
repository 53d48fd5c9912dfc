/*
 * Reads the plugin's Resources.xml and writes each Resource element into the locale string table,
 * once for each target language. Install and Update do the same work. Whether existing texts are
 * replaced depends only on the updateresources flag passed to the constructor.
 */
using System.Linq;
using System.Xml.Linq;
using Nop.Core.Data;
using Nop.Core.Domain.Localization;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.SocialWidget.Logger
{
    /// <summary>
    /// Adds the plugin's locale resources to the language of the culture (every language when none has it)
    /// </summary>
    public class InstallLocaleResources
    {
        private readonly string _languageCulture;
        private readonly bool _updateresources;

        public InstallLocaleResources(string languageCulture, bool updateresources = false, bool resetCache = false)
        {
            _languageCulture = languageCulture;
            _updateresources = updateresources;
        }

        public void Install() => Save();

        public void Update() => Save();

        /// <summary>
        /// Adds the missing resources; overwrites the others' texts when updateresources
        /// </summary>
        private void Save()
        {
            var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
            var document = XDocument.Parse(fileProvider.ReadAllText(fileProvider.MapPath($"~/Plugins/{PluginLog.PluginFolder}/Locales/Resources.xml"), System.Text.Encoding.UTF8));
            var repository = EngineContext.Current.Resolve<IRepository<LocaleStringResource>>();
            // GetAllLanguages(true) includes hidden languages. If any language matches the
            // culture, only the matching ones are kept. If none matches, for example a culture no
            // language uses, the full list stays and every language gets the resources.
            var languages = EngineContext.Current.Resolve<ILanguageService>().GetAllLanguages(true);
            if (languages.Any(l => l.LanguageCulture == _languageCulture))
                languages = languages.Where(l => l.LanguageCulture == _languageCulture).ToList();

            foreach (var element in document.Root.Elements("Resource"))
                foreach (var language in languages)
                {
                    // The name comes from the element's Name attribute and the text from its body.
                    // One lookup runs per resource and language, so 50 resources and 3 languages
                    // make 150 queries.
                    var name = (string)element.Attribute("Name");
                    var resource = repository.Table.FirstOrDefault(r => r.LanguageId == language.Id && r.ResourceName == name);
                    // Missing name and language pairs are inserted. An existing one changes only
                    // when updateresources is set and its text differs, so a plain install leaves
                    // existing texts alone and identical texts cause no update.
                    if (resource == null)
                        repository.Insert(new LocaleStringResource { LanguageId = language.Id, ResourceName = name, ResourceValue = element.Value });
                    else if (_updateresources && resource.ResourceValue != element.Value)
                    {
                        resource.ResourceValue = element.Value;
                        repository.Update(resource);
                    }
                }
        }
    }
}
