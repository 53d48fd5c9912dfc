/*
 * Gathers the stickers shown for one product, both as a flat list and sorted into buckets by
 * alignment position. It also carries a style string and container markup strings for the small
 * and big displays.
 */
using Nop.Web.Framework.Models;

using System.Collections.Generic;

using System;

using MelveVo.Plugin.Misc.Stickers.Domain;



namespace MelveVo.Plugin.Misc.Stickers.Models

{

    public record StickerBlockModel : BaseNopModel

    {

        public StickerBlockModel()

        {

            Stickers = new List<StickerModel>();

            StickersDic = new Dictionary<AlignmentTypeAdjustment, IList<StickerModel>>();

            // Seeds a bucket for every AlignmentTypeAdjustment value, so a lookup by any position
            // finds an empty list instead of throwing KeyNotFoundException; for example, an enum
            // with four values yields four empty lists.
            foreach (AlignmentTypeAdjustment position in Enum.GetValues(typeof(AlignmentTypeAdjustment)))

            {

                StickersDic[position] = new List<StickerModel>();

            }

        }

        public bool IsPost { get; set; }

        public int ProductId { get; set; }

        public string CssStyle { get; set; }

        public string DivSmallBlock { get; set; }

        public string DivBigBlock { get; set; }

        public IDictionary<AlignmentTypeAdjustment, IList<StickerModel>> StickersDic { get; set; }

        public IList<StickerModel> Stickers { get; set; }



        /// <summary>
        /// Render data for one sticker, with a separate image address and wrapper markup for the
        /// small and big picture forms, plus its text.
        /// </summary>
        public record StickerModel : BaseNopEntityModel

        {

            public string SystemName { get; set; }

            public int ProductId { get; set; }

            public string TextMessage { get; set; }

            public string ImageSmallUrl { get; set; }

            public string PictureSmallDiv { get; set; }

            public string TextSmallDiv { get; set; }

            public string ImageBigUrl { get; set; }

            public string PictureBigDiv { get; set; }

            public string TextBigDiv { get; set; }

        }

    }

}
