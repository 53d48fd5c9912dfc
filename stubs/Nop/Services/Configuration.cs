// Host stand-in: settings stored per store, written from the parts' callers.
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using Nop.Core.Configuration;
using Nop.Core.Domain.Configuration;
using Nop.Data;

namespace Nop.Services.Configuration
{
    public interface ISettingService
    {
        object LoadSetting(Type type, int storeId = 0);
        T LoadSetting<T>(int storeId = 0) where T : ISettings, new() => (T)LoadSetting(typeof(T), storeId);
        Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new() => Task.FromResult(LoadSetting<T>(storeId));

        void SaveSetting<T>(T settings, int storeId = 0) where T : ISettings, new();
        Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new()
        {
            SaveSetting(settings, storeId);
            return Task.CompletedTask;
        }

        void SaveSetting<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new();
        Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new()
        {
            SaveSetting(settings, keySelector, storeId, clearCache);
            return Task.CompletedTask;
        }

        /// <summary>Saves the value for the store when it overrides the shared value (or for all stores), else removes the store's own value.</summary>
        void SaveSettingOverridablePerStore<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new();
        Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new()
        {
            SaveSettingOverridablePerStore(settings, keySelector, overrideForStore, storeId, clearCache);
            return Task.CompletedTask;
        }

        bool SettingExists<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new();
        Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new() =>
            Task.FromResult(SettingExists(settings, keySelector, storeId));

        void DeleteSetting<T>() where T : ISettings, new();
        Task DeleteSettingAsync<T>() where T : ISettings, new()
        {
            DeleteSetting<T>();
            return Task.CompletedTask;
        }

        T GetSettingByKey<T>(string key, T defaultValue = default, int storeId = 0, bool loadSharedValueIfNotFound = false);
        Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default, int storeId = 0, bool loadSharedValueIfNotFound = false) =>
            Task.FromResult(GetSettingByKey(key, defaultValue, storeId, loadSharedValueIfNotFound));

        Setting GetSetting(string key, int storeId = 0, bool loadSharedValueIfNotFound = false);

        /// <summary>
        /// Does nothing: this stub keeps no cache, so every read goes to the repository and the
        /// clearCache arguments have no effect, unlike nopCommerce's setting service, which caches
        /// settings and clears that cache on save.
        /// </summary>
        void ClearCache() { }
        Task ClearCacheAsync() => Task.CompletedTask;
    }

    public class SettingService : ISettingService
    {
        private readonly IRepository<Setting> _settingRepository;

        public SettingService(IRepository<Setting> settingRepository) => _settingRepository = settingRepository;

        public static string GetKey(Type type, string propertyName) => $"{type.Name}.{propertyName}".ToLowerInvariant();

        private static string GetKey<T, TPropType>(Expression<Func<T, TPropType>> keySelector) =>
            GetKey(typeof(T), ((PropertyInfo)((MemberExpression)keySelector.Body).Member).Name);

        private static TypeConverter GetConverter(Type type) =>
            type == typeof(List<string>) ? new StringListConverter() : TypeDescriptor.GetConverter(type);

        private static string ToText(object value, Type type) =>
            value == null ? "" : GetConverter(type).ConvertToInvariantString(value);

        private static object FromText(string text, Type type) =>
            GetConverter(type).ConvertFromInvariantString(text ?? "");

        public Setting GetSetting(string key, int storeId = 0, bool loadSharedValueIfNotFound = false)
        {
            key = key.Trim().ToLowerInvariant();
            var settings = _settingRepository.Table.Where(s => s.Name == key).ToList();
            return settings.FirstOrDefault(s => s.StoreId == storeId) ??
                   (loadSharedValueIfNotFound && storeId > 0 ? settings.FirstOrDefault(s => s.StoreId == 0) : null);
        }

        public T GetSettingByKey<T>(string key, T defaultValue = default, int storeId = 0, bool loadSharedValueIfNotFound = false)
        {
            var setting = GetSetting(key, storeId, loadSharedValueIfNotFound);
            return setting == null ? defaultValue : (T)FromText(setting.Value, typeof(T));
        }

        private void SetSetting(Type type, string key, object value, int storeId)
        {
            var text = ToText(value, type);
            var setting = GetSetting(key, storeId);
            if (setting == null)
                _settingRepository.InsertAsync(new Setting { Name = key, Value = text, StoreId = storeId }).GetAwaiter().GetResult();
            else
            {
                setting.Value = text;
                _settingRepository.UpdateAsync(setting).GetAwaiter().GetResult();
            }
        }

        private void DeleteSetting(string key, int storeId)
        {
            var setting = GetSetting(key, storeId);
            if (setting != null)
                _settingRepository.DeleteAsync(setting).GetAwaiter().GetResult();
        }

        public object LoadSetting(Type type, int storeId = 0)
        {
            var settings = Activator.CreateInstance(type);
            var stored = _settingRepository.Table.Where(s => s.StoreId == 0 || s.StoreId == storeId).ToList();
            foreach (var property in type.GetProperties().Where(p => p.CanRead && p.CanWrite))
            {
                var key = GetKey(type, property.Name);
                var setting = stored.FirstOrDefault(s => s.Name == key && s.StoreId == storeId && storeId > 0) ??
                              stored.FirstOrDefault(s => s.Name == key && s.StoreId == 0);
                // A stored value that the converter cannot read makes FromText throw here;
                // nopCommerce also checks the converter's IsValid and skips such a property, which
                // keeps its default.
                if (setting == null || !GetConverter(property.PropertyType).CanConvertFrom(typeof(string)))
                    continue;
                property.SetValue(settings, FromText(setting.Value, property.PropertyType));
            }
            return settings;
        }

        public void SaveSetting<T>(T settings, int storeId = 0) where T : ISettings, new()
        {
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite))
                if (GetConverter(property.PropertyType).CanConvertFrom(typeof(string)))
                    SetSetting(property.PropertyType, GetKey(typeof(T), property.Name), property.GetValue(settings), storeId);
        }

        public void SaveSetting<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new() =>
            SetSetting(typeof(TPropType), GetKey(keySelector), keySelector.Compile()(settings), storeId);

        public void SaveSettingOverridablePerStore<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new()
        {
            if (overrideForStore || storeId == 0)
                SaveSetting(settings, keySelector, storeId, clearCache);
            else
                DeleteSetting(GetKey(keySelector), storeId);
        }

        public bool SettingExists<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new() =>
            GetSetting(GetKey(keySelector), storeId) != null;

        public void DeleteSetting<T>() where T : ISettings, new()
        {
            var prefix = typeof(T).Name.ToLowerInvariant() + ".";
            foreach (var setting in _settingRepository.Table.Where(s => s.Name.StartsWith(prefix)).ToList())
                _settingRepository.DeleteAsync(setting).GetAwaiter().GetResult();
        }

        /// <summary>Stores a list of names as comma-separated text.</summary>
        private class StringListConverter : TypeConverter
        {
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) =>
                ((string)value).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) =>
                string.Join(",", (List<string>)value);
        }
    }
}
