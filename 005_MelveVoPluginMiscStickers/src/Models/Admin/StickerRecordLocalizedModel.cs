/*
 * Holds one language's translations of a sticker's text fields: name, description, the three meta
 * fields and the text message. Instances sit in StickerRecordModel.Locales, one for each language,
 * told apart by LanguageId.
 */
using Nop.Web.Framework.Localization;

using Nop.Web.Framework.Mvc.ModelBinding;

using Nop.Web.Framework.Models;

using FluentValidation;




namespace MelveVo.Plugin.Misc.Stickers.Models.Admin

{
    public class StickerRecordLocalizedModel : ILocalizedLocaleModel

    {

        public int LanguageId { get; set; }



        /// <summary>
        /// Each label key matches the key used for the same field on StickerRecordModel, so the
        /// translated inputs and the default inputs show the same captions.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.Name")]

        public string Name { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.Description")]

        public string Description { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.MetaKeywords")]

        public string MetaKeywords { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.MetaDescription")]

        public string MetaDescription { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.MetaTitle")]

        public string MetaTitle { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.TextMessage")]

        public string TextMessage { get; set; }

    }

}
