using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Nop.Core;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Stores;

namespace MelveVo.Plugin.Misc.Stickers.Domain
{
    public class StickerRecord : BaseEntity, IStoreMappingSupported, ILocalizedEntity, IAclSupported
    {
        private ICollection<StickerProduct> _stickerProductRecords;
        private ICollection<StickerCategory> _stickerCategoryRecords;
        private ICollection<StickerManufacturer> _stickerManufacturerRecords;
        private ICollection<StickerCondition> _stickerConditionRecords;

        /// <summary>
        ///     Gets or sets a value indicating whether the entity is published
        /// </summary>
        public bool Published { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether the entity has been deleted
        /// </summary>
        public bool Deleted { get; set; }

        /// <summary>
        ///     Gets or sets the system name
        /// </summary>
        public string SystemName { get; set; }

        /// <summary>
        ///     Gets or sets the sticker name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     Gets or sets the sticker description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        ///     Gets or sets the Meta keywords
        /// </summary>
        public string MetaKeywords { get; set; }

        /// <summary>
        ///     Gets or sets the Meta description
        /// </summary>
        public string MetaDescription { get; set; }

        /// <summary>
        ///     Gets or sets the Meta title
        /// </summary>
        public string MetaTitle { get; set; }

        /// <summary>
        ///     Gets or sets the sticker admin comment
        /// </summary>
        public string AdminComment { get; set; }

        /// <summary>
        ///     Gets or sets the alignment type id
        /// </summary>
        public int AlignmentTypeId { get; set; }

        /// <summary>
        ///     Gets or sets the discount id
        /// </summary>
        public int DiscountId { get; set; }

        /// <summary>
        ///     Gets or sets the end discount flag
        /// </summary>
        public bool LastSticker { get; set; }

        /// <summary>
        ///     Gets or sets the date and time of date n start alignment
        /// </summary>
        public DateTime? DatenStartUtc { get; set; }

        /// <summary>
        ///     Gets or sets the date and time of date n end alignment
        /// </summary>
        public DateTime? DatenEndUtc { get; set; }

        /// <summary>
        ///     Gets or sets the sticker display order
        /// </summary>
        public int DisplayOrder { get; set; }

        /// <summary>
        ///     Gets or sets the picture identifier
        /// </summary>
        public int PictureId { get; set; }

        /// <summary>
        ///     Gets or sets the big picture width
        /// </summary>
        public int BigPictureWidth { get; set; }

        /// <summary>
        ///     Gets or sets the small picture width
        /// </summary>
        public int SmallPictureWidth { get; set; }

        /// <summary>
        ///     Gets or sets the big picture css style
        /// </summary>
        public string BigPictureCssStyle { get; set; }

        /// <summary>
        ///     Gets or sets the small picture css style
        /// </summary>
        public string SmallPictureCssStyle { get; set; }

        /// <summary>
        ///     Gets or sets the big picture css class
        /// </summary>
        public string BigPictureCssClass { get; set; }

        /// <summary>
        ///     Gets or sets the small picture css class
        /// </summary>
        public string SmallPictureCssClass { get; set; }

        /// <summary>
        ///     Gets or sets the sticker text message
        /// </summary>
        public string TextMessage { get; set; }

        /// <summary>
        ///     Gets or sets the sticker label css style
        /// </summary>
        public string TextCssStyle { get; set; }

        /// <summary>
        ///     Gets or sets the sticker label css class
        /// </summary>
        public string TextCssClass { get; set; }

        /// <summary>
        ///     Gets or sets the font size label
        /// </summary>
        public int FontSize { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether entity is subject to ACL
        /// </summary>
        public bool SubjectToAcl { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether entity is limited/restricted to certain stores
        /// </summary>
        public bool LimitedToStores { get; set; }

        /// <summary>
        ///     Gets or sets the sticker alignment type
        /// </summary>
        public AlignmentTypeAdjustment AlignmentType
        {
            get => (AlignmentTypeAdjustment) AlignmentTypeId;
            set => AlignmentTypeId = (int) value;
        }

        /// <summary>
        ///     Gets the sticker product records
        /// </summary>
        [JsonIgnore]
        public virtual ICollection<StickerProduct> StickerProductRecords
        {
            get => _stickerProductRecords ?? (_stickerProductRecords = new List<StickerProduct>());
            protected set => _stickerProductRecords = value;
        }

        /// <summary>
        ///     Gets the sticker category records
        /// </summary>
        [JsonIgnore]
        public virtual ICollection<StickerCategory> StickerCategoryRecords
        {
            get => _stickerCategoryRecords ?? (_stickerCategoryRecords = new List<StickerCategory>());
            protected set => _stickerCategoryRecords = value;
        }

        /// <summary>
        ///     Gets the sticker manufacturer records
        /// </summary>
        [JsonIgnore]
        public virtual ICollection<StickerManufacturer> StickerManufacturerRecords
        {
            get => _stickerManufacturerRecords ?? (_stickerManufacturerRecords = new List<StickerManufacturer>());
            protected set => _stickerManufacturerRecords = value;
        }

        /// <summary>
        ///     Gets the sticker condition records
        /// </summary>
        [JsonIgnore]
        public virtual ICollection<StickerCondition> StickerConditionRecords
        {
            get => _stickerConditionRecords ?? (_stickerConditionRecords = new List<StickerCondition>());
            protected set => _stickerConditionRecords = value;
        }
    }
}
