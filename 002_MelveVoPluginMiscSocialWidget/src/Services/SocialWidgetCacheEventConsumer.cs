/*
 * Listens for inserts, updates and deletes of social widget records and of settings, and clears
 * the cache in response. Record events always remove every entry whose key starts with the
 * plugin's prefix. Setting events do so only for the plugin's own settings. The key templates
 * declared here share that prefix, so one RemoveByPrefix drops both the store-wide lists and the
 * per-zone lists.
 */
using MelveVo.Plugin.Misc.SocialWidget.Domain;
using Nop.Core.Caching;
using Nop.Core.Domain.Configuration;
using Nop.Core.Events;
using Nop.Services.Events;

namespace MelveVo.Plugin.Misc.SocialWidget.Services
{
    /// <summary>
    /// Clears the cached widget zones and records when the records or the plugin's settings change
    /// </summary>
    public class SocialWidgetCacheEventConsumer :
        IConsumer<EntityInsertedEvent<SocialWidgetRec>>,
        IConsumer<EntityUpdatedEvent<SocialWidgetRec>>,
        IConsumer<EntityDeletedEvent<SocialWidgetRec>>,
        IConsumer<EntityInsertedEvent<Setting>>,
        IConsumer<EntityUpdatedEvent<Setting>>,
        IConsumer<EntityDeletedEvent<Setting>>
    {
        /// <summary>
        /// Both key templates begin with this prefix. For store 1 and zone home_page_top, the zone
        /// key formats to MelveVo.SocialWidget.ByWidgetName-1-home_page_top, which the removals
        /// below cover.
        /// </summary>
        public const string INW_PATTERN_KEY = "MelveVo.SocialWidget.";

        /// <summary>
        /// {0} : store id
        /// </summary>
        public const string INW_ALL_WIDGETS_KEY = "MelveVo.SocialWidget.AllWidgets-{0}";

        /// <summary>
        /// {0} : store id, {1} : widget zone
        /// </summary>
        public const string INW_BY_WIDGETNAME_KEY = "MelveVo.SocialWidget.ByWidgetName-{0}-{1}";

        /// <summary>
        /// The zone of the Facebook script
        /// </summary>
        public const string INW_ALL_WIDGETS_DEFAULT_KEY = "body_start_html_tag_before";

        private readonly IStaticCacheManager _cacheManager;

        public SocialWidgetCacheEventConsumer(IStaticCacheManager cacheManager)
        {
            _cacheManager = cacheManager;
        }

        private void ClearSettings(Setting setting)
        {
            // The name must start with the settings class name in lowercase plus a dot, such as
            // socialwidgetsettings.something. StartsWith here is case-sensitive, so names that
            // differ in case, and other plugins' settings, leave the cache untouched.
            if (setting.Name.StartsWith(nameof(SocialWidgetSettings).ToLowerInvariant() + "."))
                _cacheManager.RemoveByPrefix(INW_PATTERN_KEY);
        }

        /// <summary>
        /// Any change to a single record drops every plugin entry, not just those of its zone or
        /// store.
        /// </summary>
        public void HandleEvent(EntityInsertedEvent<SocialWidgetRec> eventMessage) => _cacheManager.RemoveByPrefix(INW_PATTERN_KEY);

        public void HandleEvent(EntityUpdatedEvent<SocialWidgetRec> eventMessage) => _cacheManager.RemoveByPrefix(INW_PATTERN_KEY);

        public void HandleEvent(EntityDeletedEvent<SocialWidgetRec> eventMessage) => _cacheManager.RemoveByPrefix(INW_PATTERN_KEY);

        /// <summary>
        /// Setting deletions clear too, so a removed value is not served from the cache afterwards.
        /// </summary>
        public void HandleEvent(EntityInsertedEvent<Setting> eventMessage) => ClearSettings(eventMessage.Entity);

        public void HandleEvent(EntityUpdatedEvent<Setting> eventMessage) => ClearSettings(eventMessage.Entity);

        public void HandleEvent(EntityDeletedEvent<Setting> eventMessage) => ClearSettings(eventMessage.Entity);
    }
}
