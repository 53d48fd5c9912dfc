using System.Collections.Generic;
using MelveVo.Plugin.Misc.Stickers.Domain;

namespace MelveVo.Plugin.Misc.Stickers.Services
{
    /// <summary>
    /// Lookups that return the first link matching both the owner and sticker identifiers, or null.
    /// </summary>
    public static class StickerExtensions
    {
        ///  <summary>
        /// Find the information of the related product sticker
        ///  </summary>
        /// <param name="source">Source</param>
        /// <param name="productId">Product identifier</param>
        /// <param name="stickerId">Sticker identifier</param>
        /// <returns>Return the StickerProduct entity or null</returns>
        public static StickerProduct FindStickerProduct(this IList<StickerProduct> source,
            int productId, int stickerId)
        {
            // A linear scan over the whole list; the first match wins when duplicates exist, and
            // an empty list gives null.
            foreach (var pc in source)
            {
                // Both identifiers must match, so a link to the same sticker under another product
                // is skipped.
                if (pc.ProductId != productId)
                    continue;

                if (pc.StickerId == stickerId)
                    return pc;
            }

            // Null means no link exists; callers must check before use.
            return null;
        }


        ///  <summary>
        /// Find the information of the sticker for the product category
        ///  </summary>
        /// <param name="source">Source</param>
        /// <param name="categoryId">Category identifier</param>
        /// <param name="stickerId">Sticker identifier</param>
        /// <returns>StickerCategory entity or null</returns>
        public static StickerCategory FindStickerCategory(this IList<StickerCategory> source,
            int categoryId, int stickerId)
        {
            // The same first-match rule as for products applies here, keyed on the category
            // identifier.
            foreach (var pc in source)
            {
                if (pc.CategoryId != categoryId)
                    continue;

                if (pc.StickerId == stickerId)
                    return pc;
            }

            return null;
        }

        ///  <summary>
        /// Find the information of the sticker for the product manufacturer
        ///  </summary>
        /// <param name="source">Source</param>
        /// <param name="manufacturerId">Manufacturer identifier</param>
        /// <param name="stickerId">Sticker identifier</param>
        /// <returns>Return the StickerManufacturer entity or null</returns>
        public static StickerManufacturer FindStickerManufacturer(this IList<StickerManufacturer> source,
            int manufacturerId, int stickerId)
        {
            // The same first-match rule, keyed on the manufacturer identifier; an empty list
            // returns null.
            foreach (var pc in source)
            {
                if (pc.ManufacturerId != manufacturerId)
                    continue;

                if (pc.StickerId == stickerId)
                    return pc;
            }

            return null;
        }
    }
}
