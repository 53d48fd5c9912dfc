/*
 * View model for a product's sticker block that holds its stickers both as a flat list and grouped
 * by alignment, plus nested blocks of the same type. The constructor leaves every collection
 * non-null and empty. It also seeds the alignment dictionary, so code filling it can append to any
 * alignment's list without checking for the key first.
 */
using System;
using System.Collections.Generic;
using MelveVo.Plugin.Misc.StickerManager.Domain;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.StickerManager.Models
{
    public record StickerBlockModel : BaseNopModel
    {
        public StickerBlockModel()
        {
            Stickers = new List<StickerModel>();
            StickersDic = new Dictionary<AlignmentTypeAdjustment, IList<StickerModel>>();
            // Every defined AlignmentTypeAdjustment value gets its own empty list, so reading any
            // alignment key cannot throw. Assigning a new dictionary through the setter removes
            // that guarantee.
            foreach (AlignmentTypeAdjustment alignmentTypeAdjustment in Enum.GetValues(
                typeof(AlignmentTypeAdjustment)))
            {
                StickersDic[alignmentTypeAdjustment] = new List<StickerModel>();
            }
            ProductVariantStickerBlocks = new List<StickerBlockModel>();
        }

        public bool IsPost { get; set; }
        public int ProductId { get; set; }
        public string? CssStyle { get; set; }
        public string? DivSmallBlock { get; set; }
        public string? DivBigBlock { get; set; }
        public IDictionary<AlignmentTypeAdjustment, IList<StickerModel>> StickersDic { get; set; }
        public IList<StickerModel> Stickers { get; set; }
        /// <summary>
        /// Each nested block starts with its own seeded dictionary and empty lists.
        /// </summary>
        public IList<StickerBlockModel> ProductVariantStickerBlocks { get; set; }

        public record StickerModel : BaseNopEntityModel
        {
            public string? SystemName { get; set; }
            public int ProductId { get; set; }
            public string? TextMessage { get; set; }
            public string? ImageSmallUrl { get; set; }
            public string? PictureSmallDiv { get; set; }
            public string? TextSmallDiv { get; set; }
            public string? ImageBigUrl { get; set; }
            public string? PictureBigDiv { get; set; }
            public string? TextBigDiv { get; set; }
        }
    }
}
