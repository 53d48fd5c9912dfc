/*
 * Sets the big and small picture widths of a sticker to one fifth of the store's product detail
 * and thumbnail picture sizes.
 */
namespace MelveVo.Plugin.Misc.Stickers.Extensions
{
    using MelveVo.Plugin.Misc.Stickers.Domain;
    using Nop.Core.Domain.Media;
    using Nop.Core.Infrastructure;
    using System;

    public static class StickerExtensions
    {
        public static void UpdatePictureSizes(this StickerRecord stickerRecord)
        {
            if (stickerRecord == null)
            {
                throw new ArgumentNullException("stickerRecord");
            }
            // A sticker without a picture keeps its widths, and both media sizes must be nonzero
            // or neither width changes; for example, a detail size of 550 and a thumbnail size of
            // 415 give widths 110 and 83 by integer division.
            if (stickerRecord.PictureId != 0)
            {
                MediaSettings settings = EngineContext.Current.Resolve<MediaSettings>();
                if ((settings.ProductDetailsPictureSize != 0) && (settings.ProductThumbPictureSize != 0))
                {
                    stickerRecord.BigPictureWidth = settings.ProductDetailsPictureSize / 5;
                    stickerRecord.SmallPictureWidth = settings.ProductThumbPictureSize / 5;
                }
            }
        }
    }
}
