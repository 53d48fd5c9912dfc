using Nop.Core;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Stores;

namespace MelveVo.Plugin.Misc.StickerManager.Domain
{
    /// <summary>
    /// Represents a sticker.
    /// </summary>
    public class StickerRecord : BaseEntity, IStoreMappingSupported, ILocalizedEntity, IAclSupported
    {
        #region Properties
        #region Base Properties
        /// <summary>
        /// Gets or sets a value indicating whether the entity is published
        /// </summary>
        public bool Published { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the entity has been deleted
        /// </summary>
        public bool Deleted { get; set; }

        /// <summary>
        /// Gets or sets the system name of this sticker
        /// </summary>
        public string SystemName { get; set; }
        /// <summary>
        /// Gets or sets the name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the meta keywords
        /// </summary>
        public string MetaKeywords { get; set; }

        /// <summary>
        /// Gets or sets the meta description
        /// </summary>
        public string MetaDescription { get; set; }

        /// <summary>
        /// Gets or sets the meta title
        /// </summary>
        public string MetaTitle { get; set; }

        /// <summary>
        /// Gets or sets the admin comment
        /// </summary>
        public string AdminComment { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to include in top menu
        /// </summary>
        public bool IncludeInTopMenu { get; set; }

        /// <summary>
        /// Gets or sets the top menu name
        /// </summary>
        public string TopMenuName { get; set; }
        public int TopMenuDisplayOrder { get; set; }
        
        public int AlignmentTypeId { get; set; }
        public AlignmentTypeAdjustment AlignmentType
        {
            get => (AlignmentTypeAdjustment)AlignmentTypeId;
            set => AlignmentTypeId = (int)value;
        }

        /// <summary>
        /// Gets or sets add new sale discount
        /// </summary>
        public int DiscountId { get; set; }

        /// <summary>
        /// apply special price as last sticker label
        /// </summary>
        public bool LastSticker { get; set; }

        /// <summary>
        /// Gets or sets label display start datetime UTC
        /// </summary>
        public DateTime? DatenStartUtc { get; set; }

        /// <summary>
        /// Gets or sets label display end datetime UTC
        /// </summary>
        public DateTime? DatenEndUtc { get; set; }
        #endregion

        /// <summary>
        /// Gets or sets the display order
        /// </summary>
        public int DisplayOrder { get; set; }

        public int PictureId { get; set; }

        /// <summary>
        /// Gets or sets the big picture width
        /// </summary>
        public int BigPictureWidth { get; set; }

        /// <summary>
        /// Gets or sets the small picture width
        /// </summary>
        public int SmallPictureWidth { get; set; }

        public string BigPictureCssStyle { get; set; }
        public string SmallPictureCssStyle { get; set; }

        public string BigPictureCssClass { get; set; }
        public string SmallPictureCssClass { get; set; }

        public string TextMessage { get; set; }
        public string TextCssStyle { get; set; }
        public string TextCssClass { get; set; }
        public int FontSize { get; set; }


        public bool SubjectToAcl { get; set; }

        public bool LimitedToStores { get; set; }

        public bool HasProducts
        {
            get;set;
        }
        public bool HasCategories
        {
            get; set;
        }
        public bool HasManufacturers
        {
            get; set;
        }

        public bool HasConditions
        {
            get; set;
        }
        #endregion
    }
}
