/*
 * A named group of product overviews for display, pairing a carousel title with the product models
 * shown in it.
 */
using Nop.Web.Framework.Models;

using System.Collections.Generic;

using Nop.Web.Models.Catalog;



namespace MelveVo.Plugin.Misc.Stickers.Models

{

    public record CarouselModel : BaseNopModel

    {

        public string CarouselName { get; set; }

        public IEnumerable<ProductOverviewModel> CustomProductModels { get; set; }

    }

}
