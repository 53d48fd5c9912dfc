/*
 * Sets a sticker's big and small picture widths from the store's product picture sizes.
 */
using Nop.Core.Domain.Media;
using Nop.Core.Infrastructure;
using MelveVo.Plugin.Misc.StickerManager.Domain;


namespace MelveVo.Plugin.Misc.StickerManager.Extensions
{
    public static class StickerExtensions
    {
        public static void UpdatePictureSizes(this StickerRecord stickerRecord)
        {
            if (stickerRecord == null)
                throw new ArgumentNullException(nameof(stickerRecord));

            var pictureId = stickerRecord.PictureId;

            // Stickers with no picture keep their current widths.
            if (pictureId == 0)
                return;

            var mediaSettings = EngineContext.Current.Resolve<MediaSettings>();

            // If either size setting is zero, neither width changes.
            if (mediaSettings.ProductDetailsPictureSize == 0)
                return;

            if (mediaSettings.ProductThumbPictureSize == 0)
                return;

            // Integer division by five, so a details size of 550 gives 110 and a thumbnail size of
            // 415 gives 83.
            stickerRecord.BigPictureWidth = mediaSettings.ProductDetailsPictureSize / 5;
            stickerRecord.SmallPictureWidth = mediaSettings.ProductThumbPictureSize / 5;
        }
    }
}
