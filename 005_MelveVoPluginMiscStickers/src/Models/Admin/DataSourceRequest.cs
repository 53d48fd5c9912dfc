/*
 * Carries paging input for a list request scoped to one sticker, defaulting to the first page of
 * ten rows.
 */
using FluentValidation;



namespace MelveVo.Plugin.Misc.Stickers.Models.Admin

{
    public class DataSourceRequest

    {

        public DataSourceRequest()

        {

            Page = 1;

            PageSize = 10;

        }



        public int Page{ get; set; }

        public int PageSize { get; set; }

        public int StickerId { get; set; }

    }

}
