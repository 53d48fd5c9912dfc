/*
 * Page model for a category-like listing of products with its own name, description, meta fields,
 * view path and catalog paging state.
 */
using Nop.Web.Framework.Models;

using System.Collections.Generic;

using Nop.Web.Models.Catalog;



namespace MelveVo.Plugin.Misc.Stickers.Models

{

    public record VirtualCategoryModel : BaseNopEntityModel

    {

        /// <summary>
        /// Both the product list and the paging context start non-null, so a page can render with
        /// zero products.
        /// </summary>
        public VirtualCategoryModel()

        {

            Products = new List<ProductOverviewModel>();

            PagingFilteringContext = new CatalogPagingFilteringModel();

        }



        public string SystemName { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string MetaKeywords { get; set; }

        public string MetaDescription { get; set; }

        public string MetaTitle { get; set; }

        public string PathView { get; set; }

        public CatalogPagingFilteringModel PagingFilteringContext { get; set; }



        public IList<ProductOverviewModel> Products { get; set; }

    }

}
