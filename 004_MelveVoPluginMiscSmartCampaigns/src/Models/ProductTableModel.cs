using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Models
{
    /// <summary>
    /// Represents product on grid table model
    /// </summary>
    public record ProductTableModel : BaseNopModel
    {
        #region Properties

        /// <summary>
        /// Gets or sets the product id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the product name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the product SeoUrl
        /// </summary>
        public string SeoUrl { get; set; }

        /// <summary>
        /// Gets or sets the product SE name
        /// </summary>
        public string ProductSeName { get; set; }

        /// <summary>
        /// Gets or sets the product name
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// Gets or sets the product attribute info
        /// </summary>
        public string AttributeInfo { get; set; }

        /// <summary>
        /// Gets or sets the review add url
        /// </summary>
        public string ReviewUrl { get; set; }

        /// <summary>
        /// Gets or sets the picture url
        /// </summary>
        public string PictureUrl { get; set; }

        /// <summary>
        /// Gets or sets the download url
        /// </summary>
        public string DownloadUrl { get; set; }

        /// <summary>
        /// Gets or sets the product price
        /// </summary>
        public string Price { get; set; }

        /// <summary>
        /// Gets or sets the old product price
        /// </summary>
        public string OldPrice { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether product reviews are enabled per store
        /// </summary>
        public bool ShowProductReviewsPerStore { get; set; }

        /// <summary>
        /// Gets or sets total sum of product rating
        /// </summary>
        public int RatingSum { get; set; }

        /// <summary>
        /// Gets or sets product total reviews
        /// </summary>
        public int TotalReviews { get; set; }

        /// <summary>
        /// Gets or sets language id for current product
        /// </summary>
        public int LanguageId { get; set; }

        #endregion
    }
}
