// Host stand-in: languages, locale resources and localized values, written from the parts' callers.
namespace Nop.Core.Domain.Localization
{
    public class Language : BaseEntity
    {
        public string Name { get; set; }
        public string LanguageCulture { get; set; }
        public string UniqueSeoCode { get; set; }
        public int DefaultCurrencyId { get; set; }
        public bool Published { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class LocaleStringResource : BaseEntity
    {
        public int LanguageId { get; set; }
        public string ResourceName { get; set; }
        public string ResourceValue { get; set; }
    }

    public class LocalizedProperty : BaseEntity
    {
        public int EntityId { get; set; }
        public int LanguageId { get; set; }
        public string LocaleKeyGroup { get; set; }
        public string LocaleKey { get; set; }
        public string LocaleValue { get; set; }
    }

    /// <summary>Marks an entity whose properties may have a value per language.</summary>
    public interface ILocalizedEntity { }
}

namespace Nop.Core.Domain.Configuration
{
    /// <summary>
    /// Setting has no ToString override here, so it prints the type name. nopCommerce's Setting
    /// returns Name.
    /// </summary>
    public class Setting : BaseEntity
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Domain.Stores
{
    /// <summary>An entity that may be shown in some stores only.</summary>
    public interface IStoreMappingSupported
    {
        bool LimitedToStores { get; set; }
    }

    public class StoreMapping : BaseEntity
    {
        public int EntityId { get; set; }
        public string EntityName { get; set; }
        public int StoreId { get; set; }

        /// <summary>The mapped store, loaded when read.</summary>
        public Store Store => Nop.Core.Infrastructure.EngineContext.Current.Resolve<Nop.Data.IRepository<Store>>().Table.FirstOrDefault(s => s.Id == StoreId);
    }

    public class Store : BaseEntity
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public bool SslEnabled { get; set; }
        public int DisplayOrder { get; set; }
    }
}

namespace Nop.Core.Domain.Directory
{
    public class Currency : BaseEntity
    {
        public string Name { get; set; }
        public string CurrencyCode { get; set; }
        public decimal Rate { get; set; }
        public string DisplayLocale { get; set; }
        public string CustomFormatting { get; set; }
        public bool Published { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class CurrencySettings : Nop.Core.Configuration.ISettings
    {
        public int PrimaryStoreCurrencyId { get; set; }
    }
}

namespace Nop.Core.Domain.Security
{
    public class SecuritySettings : Nop.Core.Configuration.ISettings
    {
        public bool ForceSslForAllPages { get; set; }
    }
}

namespace Nop.Core.Domain.Cms
{
    public class WidgetSettings : Nop.Core.Configuration.ISettings
    {
        public List<string> ActiveWidgetSystemNames { get; set; } = new();
    }
}

namespace Nop.Core.Domain.Seo
{
    public class UrlRecord : BaseEntity
    {
        public int EntityId { get; set; }
        public string EntityName { get; set; }
        public string Slug { get; set; }
        public bool IsActive { get; set; }
        public int LanguageId { get; set; }
    }
}

namespace Nop.Core.Domain.Media
{
    public class Picture : BaseEntity
    {
        public string MimeType { get; set; }
        public string SeoFilename { get; set; }
        public string AltAttribute { get; set; }
        public string TitleAttribute { get; set; }
    }

    public class PictureBinary : BaseEntity
    {
        public int PictureId { get; set; }
        public byte[] BinaryData { get; set; }
    }
}

namespace Nop.Core.Domain.Messages
{
    /// <summary>An e-mail waiting to be sent; the stand-in sends none.</summary>
    public class QueuedEmail : BaseEntity
    {
        public int PriorityId { get; set; }
        public QueuedEmailPriority Priority { get => (QueuedEmailPriority)PriorityId; set => PriorityId = (int)value; }
        public string From { get; set; }
        public string FromName { get; set; }
        public string To { get; set; }
        public string ToName { get; set; }
        public int EmailAccountId { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string Bcc { get; set; }
        public int AttachedDownloadId { get; set; }
        public DateTime? DontSendBeforeDateUtc { get; set; }
        public DateTime? SentOnUtc { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public string CC { get; set; }
        public string AttachmentFilePath { get; set; }
        public string AttachmentFileName { get; set; }
    }
}

namespace Nop.Core.Domain.Logging
{
    /// <summary>
    /// The log type is kept as its keyword string here. nopCommerce's ActivityLog refers to its
    /// ActivityLogType through ActivityLogTypeId and also records an IP address.
    /// </summary>
    public class ActivityLog : BaseEntity
    {
        public string SystemKeyword { get; set; }
        public string Comment { get; set; }
        public int? EntityId { get; set; }
        public string EntityName { get; set; }
        public int CustomerId { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class Log : BaseEntity
    {
        public string ShortMessage { get; set; }
        public string FullMessage { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }
}

namespace Nop.Core.Domain.News
{
    public class NewsItem : BaseEntity
    {
        public string Title { get; set; }
        public string MetaTitle { get; set; }
        public string MetaDescription { get; set; }
    }
}

namespace Nop.Core.Domain.Blogs
{
    public class BlogPost : BaseEntity
    {
        public string Title { get; set; }
        public string MetaTitle { get; set; }
        public string MetaDescription { get; set; }
    }
}
