// Host stand-in: security, SEO, topic, message and settings entities of the sync-era parts, written from the parts' callers.

namespace Nop.Core.Domain.Seo
{
    /// <summary>An entity that has a search-engine-friendly name.</summary>
    public interface ISlugSupported { }

    public class SeoSettings : Nop.Core.Configuration.ISettings
    {
        public bool OpenGraphMetaTags { get; set; }
        public bool TwitterMetaTags { get; set; }
    }
}

namespace Nop.Core.Domain.Topics
{
    /// <summary>
    /// This Topic implements none of ILocalizedEntity, ISlugSupported, IStoreMappingSupported or
    /// IAclSupported. nopCommerce's Topic implements all four, so localized values, slugs, store
    /// limits and ACL are not tied to it here.
    /// </summary>
    public class Topic : BaseEntity
    {
        public string SystemName { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public bool Published { get; set; }
        public int TopicTemplateId { get; set; }
        public bool IncludeInSitemap { get; set; }
        public bool IsPasswordProtected { get; set; }
        public bool IncludeInFooterColumn1 { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class TopicTemplate : BaseEntity
    {
        public string Name { get; set; }
        public string ViewPath { get; set; }
        public int DisplayOrder { get; set; }
    }
}

namespace Nop.Core.Domain.Messages
{
    public class MessageTemplate : BaseEntity, Nop.Core.Domain.Localization.ILocalizedEntity, Nop.Core.Domain.Stores.IStoreMappingSupported
    {
        public string Name { get; set; }
        public string BccEmailAddresses { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public bool IsActive { get; set; }
        public int EmailAccountId { get; set; }
        public bool LimitedToStores { get; set; }
    }

}

namespace Nop.Core.Domain.Common
{
    public class CommonSettings : Nop.Core.Configuration.ISettings
    {
        public bool UseFullTextSearch { get; set; }
        public int FullTextMode { get; set; }
    }

}

namespace Nop.Core.Domain.Customers
{
    public class CustomerSettings : Nop.Core.Configuration.ISettings
    {
        public bool AllowViewingProfiles { get; set; }
        public bool AllowCustomersToUploadAvatars { get; set; }
        public bool DefaultAvatarEnabled { get; set; }
    }
}

namespace Nop.Core.Domain.Media
{
    public enum PictureType
    {
        Entity = 1,
        Avatar = 10
    }
}

namespace Nop.Core.Domain.Localization
{
    public class LocalizationSettings : Nop.Core.Configuration.ISettings
    {
        public int DefaultAdminLanguageId { get; set; }
        public bool SeoFriendlyUrlsForLanguagesEnabled { get; set; }
    }
}

namespace Nop.Core.Domain.Logging
{
    public class ActivityLogType : BaseEntity
    {
        public string SystemKeyword { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; set; }
    }
}
