// Host stand-in: locale resources and localized values, written from the parts' callers.
using System.Linq.Expressions;
using System.Reflection;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Localization;
using Nop.Data;
using Nop.Services.Configuration;

namespace Nop.Services.Localization
{
    public interface ILanguageService
    {
        IList<Language> GetAllLanguages(bool showHidden = false, int storeId = 0);
        Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0) => Task.FromResult(GetAllLanguages(showHidden, storeId));
        Language GetLanguageById(int languageId);
        Language GetLanguageById(int languageId, bool loadCacheableCopy) => GetLanguageById(languageId);
        Task<Language> GetLanguageByIdAsync(int languageId) => Task.FromResult(GetLanguageById(languageId));
    }

    public class LanguageService : ILanguageService
    {
        private readonly IRepository<Language> _languageRepository;

        public LanguageService(IRepository<Language> languageRepository) => _languageRepository = languageRepository;

        /// <summary>
        /// storeId is ignored in this stub, so every language comes back whatever the store;
        /// nopCommerce's LanguageService keeps only the languages mapped to the store when storeId
        /// is greater than zero.
        /// </summary>
        public IList<Language> GetAllLanguages(bool showHidden = false, int storeId = 0) =>
            _languageRepository.Table.Where(l => showHidden || l.Published).OrderBy(l => l.DisplayOrder).ThenBy(l => l.Id).ToList();

        public Language GetLanguageById(int languageId) => _languageRepository.GetByIdAsync(languageId).Result;
    }

    public interface ILocalizationService
    {
        string GetResource(string resourceKey);
        Task<string> GetResourceAsync(string resourceKey) => Task.FromResult(GetResource(resourceKey));

        /// <summary>A resource of the language; when there is none, the key is shown if displayIfNothingFound, else nothing.</summary>
        string GetResource(string resourceKey, int languageId, bool logIfNotFound = true, bool displayIfNothingFound = true);

        /// <summary>A resource of the language; when there is none, the default value, else nothing or the key.</summary>
        Task<string> GetResourceAsync(string resourceKey, int languageId, bool logIfNotFound = true, string defaultValue = "", bool returnEmptyIfNotFound = false);

        TPropType GetLocalized<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector,
            int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where TEntity : BaseEntity;
        Task<TPropType> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector,
            int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where TEntity : BaseEntity =>
            Task.FromResult(GetLocalized(entity, keySelector, languageId, returnDefaultValue, ensureTwoPublishedLanguages));

        string GetLocalizedEnum<TEnum>(TEnum enumValue, int? languageId = null) where TEnum : struct;
        Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue, int? languageId = null) where TEnum : struct =>
            Task.FromResult(GetLocalizedEnum(enumValue, languageId));

        Task<string> GetLocalizedSettingAsync<TSettings>(TSettings settings, Expression<Func<TSettings, string>> keySelector,
            int languageId, int storeId, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where TSettings : ISettings, new();

        Task SaveLocalizedSettingAsync<TSettings>(TSettings settings, Expression<Func<TSettings, string>> keySelector,
            int languageId, string value) where TSettings : ISettings, new();
    }

    public interface ILocalizedEntityService
    {
        void SaveLocalizedValue<T>(T entity, Expression<Func<T, string>> keySelector, string localeValue, int languageId) where T : BaseEntity, ILocalizedEntity;

        Task SaveLocalizedValueAsync<T>(T entity, Expression<Func<T, string>> keySelector, string localeValue, int languageId) where T : BaseEntity, ILocalizedEntity
        {
            SaveLocalizedValue(entity, keySelector, localeValue, languageId);
            return Task.CompletedTask;
        }
    }

    /// <summary>Stores an entity's value for a language; an empty value removes it.</summary>
    public class LocalizedEntityService : ILocalizedEntityService
    {
        private readonly Nop.Core.Data.IRepository<LocalizedProperty> _localizedPropertyRepository;

        public LocalizedEntityService(Nop.Core.Data.IRepository<LocalizedProperty> localizedPropertyRepository) => _localizedPropertyRepository = localizedPropertyRepository;

        public void SaveLocalizedValue<T>(T entity, Expression<Func<T, string>> keySelector, string localeValue, int languageId) where T : BaseEntity, ILocalizedEntity
        {
            var keyGroup = typeof(T).Name;
            var key = ((MemberExpression)keySelector.Body).Member.Name;
            var property = _localizedPropertyRepository.Table.FirstOrDefault(lp =>
                lp.EntityId == entity.Id && lp.LocaleKeyGroup == keyGroup && lp.LocaleKey == key && lp.LanguageId == languageId);
            if (property == null)
            {
                if (!string.IsNullOrEmpty(localeValue))
                    _localizedPropertyRepository.Insert(new LocalizedProperty { EntityId = entity.Id, LocaleKeyGroup = keyGroup, LocaleKey = key, LanguageId = languageId, LocaleValue = localeValue });
            }
            else if (string.IsNullOrEmpty(localeValue))
                _localizedPropertyRepository.Delete(property);
            else
            {
                property.LocaleValue = localeValue;
                _localizedPropertyRepository.Update(property);
            }
        }
    }

    /// <summary>Reads resources and localized values from the database, without a cache.</summary>
    public class LocalizationService : ILocalizationService
    {
        private const string SettingKeyGroup = "Setting";

        private readonly IRepository<LocaleStringResource> _resourceRepository;
        private readonly IRepository<LocalizedProperty> _localizedPropertyRepository;
        private readonly ILanguageService _languageService;
        private readonly ISettingService _settingService;
        private readonly IWorkContext _workContext;

        public LocalizationService(IRepository<LocaleStringResource> resourceRepository,
            IRepository<LocalizedProperty> localizedPropertyRepository,
            ILanguageService languageService,
            ISettingService settingService,
            IWorkContext workContext)
        {
            _resourceRepository = resourceRepository;
            _localizedPropertyRepository = localizedPropertyRepository;
            _languageService = languageService;
            _settingService = settingService;
            _workContext = workContext;
        }

        private string FindResource(string resourceKey, int languageId)
        {
            var key = (resourceKey ?? "").Trim().ToLowerInvariant();
            return _resourceRepository.Table
                .Where(r => r.LanguageId == languageId && r.ResourceName.ToLower() == key)
                .Select(r => r.ResourceValue).FirstOrDefault();
        }

        public string GetResource(string resourceKey) => GetResource(resourceKey, _workContext.WorkingLanguage.Id);

        /// <summary>
        /// logIfNotFound is ignored in this stub, and a missing resource only falls back to the key
        /// or an empty string; nopCommerce's LocalizationService also writes a warning to the log
        /// when the resource is missing and logIfNotFound is true.
        /// </summary>
        public string GetResource(string resourceKey, int languageId, bool logIfNotFound = true, bool displayIfNothingFound = true) =>
            FindResource(resourceKey, languageId) ?? (displayIfNothingFound ? resourceKey : string.Empty);

        /// <summary>
        /// The logIfNotFound argument has no effect here, unlike nopCommerce, which logs a warning
        /// for a missing resource when it is true.
        /// </summary>
        public Task<string> GetResourceAsync(string resourceKey, int languageId, bool logIfNotFound = true, string defaultValue = "", bool returnEmptyIfNotFound = false)
        {
            var value = FindResource(resourceKey, languageId);
            if (value == null && !string.IsNullOrEmpty(defaultValue))
                value = defaultValue;
            return Task.FromResult(value ?? (returnEmptyIfNotFound ? string.Empty : resourceKey));
        }

        private string GetLocalizedValue(int entityId, string keyGroup, string key, int languageId) =>
            _localizedPropertyRepository.Table
                .Where(lp => lp.EntityId == entityId && lp.LocaleKeyGroup == keyGroup && lp.LocaleKey == key && lp.LanguageId == languageId)
                .Select(lp => lp.LocaleValue).FirstOrDefault();

        private bool UseLocalized(int languageId, bool ensureTwoPublishedLanguages) =>
            languageId > 0 && (!ensureTwoPublishedLanguages || _languageService.GetAllLanguages().Count > 1);

        public TPropType GetLocalized<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector,
            int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where TEntity : BaseEntity
        {
            ArgumentNullException.ThrowIfNull(entity);
            var property = (PropertyInfo)((MemberExpression)keySelector.Body).Member;
            var language = languageId ?? _workContext.WorkingLanguage.Id;
            if (UseLocalized(language, ensureTwoPublishedLanguages))
            {
                var value = GetLocalizedValue(entity.Id, typeof(TEntity).Name, property.Name, language);
                if (!string.IsNullOrEmpty(value))
                    return (TPropType)System.ComponentModel.TypeDescriptor.GetConverter(typeof(TPropType)).ConvertFromInvariantString(value);
            }
            return returnDefaultValue ? keySelector.Compile()(entity) : default;
        }

        public string GetLocalizedEnum<TEnum>(TEnum enumValue, int? languageId = null) where TEnum : struct
        {
            var key = $"Enums.{typeof(TEnum)}.{enumValue}";
            var value = FindResource(key, languageId ?? _workContext.WorkingLanguage.Id);
            return string.IsNullOrEmpty(value) ? CommonHelper.ConvertEnum(enumValue.ToString()) : value;
        }

        private static string SettingKey<TSettings>(Expression<Func<TSettings, string>> keySelector) =>
            SettingService.GetKey(typeof(TSettings), ((MemberExpression)keySelector.Body).Member.Name);

        public Task<string> GetLocalizedSettingAsync<TSettings>(TSettings settings, Expression<Func<TSettings, string>> keySelector,
            int languageId, int storeId, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where TSettings : ISettings, new()
        {
            var key = SettingKey(keySelector);
            var setting = _settingService.GetSetting(key, storeId, true);
            if (setting == null)
                return Task.FromResult<string>(null);
            var value = UseLocalized(languageId, ensureTwoPublishedLanguages)
                ? GetLocalizedValue(setting.Id, SettingKeyGroup, key, languageId)
                : null;
            return Task.FromResult(!string.IsNullOrEmpty(value) ? value : returnDefaultValue ? setting.Value : value);
        }

        public async Task SaveLocalizedSettingAsync<TSettings>(TSettings settings, Expression<Func<TSettings, string>> keySelector,
            int languageId, string value) where TSettings : ISettings, new()
        {
            var key = SettingKey(keySelector);
            var setting = _settingService.GetSetting(key);
            if (setting == null)
                return;
            var property = _localizedPropertyRepository.Table.FirstOrDefault(lp =>
                lp.EntityId == setting.Id && lp.LocaleKeyGroup == SettingKeyGroup && lp.LocaleKey == key && lp.LanguageId == languageId);
            if (property == null)
            {
                if (!string.IsNullOrEmpty(value))
                    await _localizedPropertyRepository.InsertAsync(new LocalizedProperty
                    {
                        EntityId = setting.Id, LocaleKeyGroup = SettingKeyGroup, LocaleKey = key, LanguageId = languageId, LocaleValue = value
                    });
            }
            else if (string.IsNullOrEmpty(value))
                await _localizedPropertyRepository.DeleteAsync(property);
            else
            {
                property.LocaleValue = value;
                await _localizedPropertyRepository.UpdateAsync(property);
            }
        }
    }
}
