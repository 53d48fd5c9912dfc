/*
 * Linear-search helpers over lists of sticker link records. Each one returns the first entry whose
 * owner id (product, category or manufacturer) and sticker id both match the given pair.
 */
using System.Collections.Generic;
using MelveVo.Plugin.Misc.StickerManager.Domain;

namespace MelveVo.Plugin.Misc.StickerManager.Services
{
    public static class StickerManagerExtensions
    {
        /// <summary>
        /// Scans in list order and returns the earliest match, so duplicate pairs yield the first
        /// one. Returns null when nothing matches or the list is empty; a null list throws once
        /// enumeration starts.
        /// </summary>
        public static StickerProduct FindStickerProduct(this IList<StickerProduct> source, int productId, int stickerId)
        {
            foreach (StickerProduct item in source)
            {
                if (item.ProductId == productId && item.StickerId == stickerId)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Same first-match scan as the product lookup, keyed on category id plus sticker id.
        /// </summary>
        public static StickerCategory FindStickerCategory(this IList<StickerCategory> source, int categoryId, int stickerId)
        {
            foreach (StickerCategory item in source)
            {
                if (item.CategoryId == categoryId && item.StickerId == stickerId)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Same first-match scan, keyed on manufacturer id plus sticker id.
        /// </summary>
        public static StickerManufacturer FindStickerManufacturer(this IList<StickerManufacturer> source, int manufacturerId, int stickerId)
        {
            foreach (StickerManufacturer item in source)
            {
                if (item.ManufacturerId == manufacturerId && item.StickerId == stickerId)
                {
                    return item;
                }
            }
            return null;
        }
    }
}
