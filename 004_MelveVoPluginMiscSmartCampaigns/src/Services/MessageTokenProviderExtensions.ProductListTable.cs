/*
 * Builds an HTML fragment that lists products for a campaign message. Each product becomes a
 * ProductTableModel with its localized texts, SEO name, first picture, formatted prices and up to
 * three approved reviews. The models and the store URL then go to
 * TemplatesTable.MyTableTemplateAsync, and its output is wrapped in empty paragraphs. Services and
 * settings are resolved from EngineContext on each call. The store, customer and currency fall
 * back to the current context when none is supplied or found.
 */
using System.Numerics;
using System.Text;
using System.Runtime.CompilerServices;
using MelveVo.Plugin.Misc.SmartCampaigns.Models;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Seo;
using Nop.Services.Messages;
using Nop.Services.Media;
using Nop.Services.Customers;
using Nop.Services.Stores;
using Nop.Services.Tax;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services;

public static partial class MessageTokenProviderExtensions
{

    /// <summary>
    /// Returns the list of products as a table
    /// </summary>
    /// <param name="messageTokenProvider">Message token provider</param>
    /// <param name="products">List of Products</param>
    /// <param name="languageId">Language Id</param>
    /// <param name="template">Template</param>
    /// <param name="storeId">Store Id</param>
    /// <param name="customer">Customer</param>
    /// <returns>a collection of products</returns>
    public static async Task<string> ProductListToHtmlTableAsync(
        this IMessageTokenProvider messageTokenProvider,
        IList<Product> products,
        int languageId,
        string template,
        int storeId = 0,
        Customer customer = null)
    {
        var storeService = EngineContext.Current.Resolve<IStoreService>();
        // When the lookup by id returns null, the current store is used instead; its Id then
        // scopes the settings and review queries below.
        var store = await storeService.GetStoreByIdAsync(storeId) ?? await EngineContext.Current.Resolve<IStoreContext>().GetCurrentStoreAsync();

        // The customer is needed by GetFinalPriceAsync, so a missing argument falls back to the
        // current customer rather than staying null.
        customer ??= await EngineContext.Current.Resolve<IWorkContext>().GetCurrentCustomerAsync();

        var currencyService = EngineContext.Current.Resolve<ICurrencyService>();
        // The currency is looked up by code, not taken from the customer; if it does not exist,
        // the working currency is used for the conversion and formatting calls.
        var currency = await currencyService.GetCurrencyByCodeAsync("BGN");
        currency ??= await EngineContext.Current.Resolve<IWorkContext>().GetWorkingCurrencyAsync();

        // The store URL is handed to the table template along with the product models.
        var storePath = store.Url;

        var languageService = EngineContext.Current.Resolve<ILanguageService>();

        var productService = EngineContext.Current.Resolve<IProductService>();
        var productReviewService = EngineContext.Current.Resolve<IProductReviewService>();
        var settingService = EngineContext.Current.Resolve<ISettingService>();
        var pictureService = EngineContext.Current.Resolve<IPictureService>();
        var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
        var urlRecordService = EngineContext.Current.Resolve<IUrlRecordService>();
        var localizationSettings = await settingService.LoadSettingAsync<LocalizationSettings>(store.Id);
        var catalogSettings = await settingService.LoadSettingAsync<CatalogSettings>(store.Id);
        // SmartCampaignSettings.edit_109, loaded for the resolved store, chooses between the two
        // price branches in the loop.
        var smartCampaignSettings = await settingService.LoadSettingAsync<SmartCampaignSettings>(store.Id);

        var priceFormatter = EngineContext.Current.Resolve<IPriceFormatter>();
        var priceCalculationService = EngineContext.Current.Resolve<IPriceCalculationService>();
        var taxService = EngineContext.Current.Resolve<ITaxService>();

        var tableProducts = new List<ProductTableModel>();
        var sb = new StringBuilder();

        // The language is looked up once and its Id is dereferenced for every product, so
        // languageId must match an existing language.
        var language = await languageService.GetLanguageByIdAsync(languageId);

        foreach (var product in products)
        {
            // Only one picture is requested. When the product has none, id 0 is passed to
            // GetPictureUrlAsync, and the title and alt texts switch to the ".Details" resource
            // formats.
            var picture = (await pictureService.GetPicturesByProductIdAsync(product.Id, 1)).FirstOrDefault();
            var pictureUrl = await pictureService.GetPictureUrlAsync(picture?.Id ?? 0);

            // ProductPrice = { ... } is a nested object initializer that sets members on an
            // existing object, so ProductTableModel must already create its ProductPrice instance.
            // When edit_109 is true, both values come from the final price without discounts and
            // differ only in the third FormatPriceAsync argument; product.OldPrice is not used.
            // Otherwise the current price is the discounted final price and the old price is
            // product.OldPrice. Each goes through GetProductPriceAsync and is converted from the
            // primary store currency into the chosen currency before formatting.
            var productModel = new ProductTableModel
            {
                Id = product.Id,
                ProductName = await localizationService.GetLocalizedAsync(product, x => x.Name, language.Id),
                ShortDescription = await localizationService.GetLocalizedAsync(product, x => x.ShortDescription, language.Id),
                Sku = product.Sku,
                ProductSeName = await urlRecordService.GetSeNameAsync(product, language.Id, ensureTwoPublishedLanguages: false),

                //pictures
                DefaultPictureModel = new ProductDetailsPictureModel
                {
                    Name = await localizationService.GetLocalizedAsync(product, x => x.Name, language.Id),
                    FullSizeImageUrl = pictureUrl,
                    ImageUrl = pictureUrl,
                    //"title" attribute
                    Title = picture != null
                        ? string.Format(await localizationService.GetResourceAsync("Media.Product.ImageLinkTitleFormat"), product.Name) : string.Format(await localizationService.GetResourceAsync("Media.Product.ImageLinkTitleFormat.Details"), await localizationService.GetLocalizedAsync(product, p => p.Name, language.Id)),
                    //"alt" attribute
                    AlternateText = picture != null
                        ? string.Format(await localizationService.GetResourceAsync("Media.Product.ImageAlternateTextFormat"), product.Name) : string.Format(await localizationService.GetResourceAsync("Media.Product.ImageAlternateTextFormat.Details"), await localizationService.GetLocalizedAsync(product, p => p.Name, language.Id)
                )
                },
                
                ProductPrice =
                {
                    ProductPrice = smartCampaignSettings.edit_109
                        ? await priceFormatter.FormatPriceAsync((await priceCalculationService.GetFinalPriceAsync(product, customer, store, null, includeDiscounts: false)).finalPrice, true, false)
                        : await priceFormatter.FormatPriceAsync(
                            await currencyService.ConvertFromPrimaryStoreCurrencyAsync(
                                (await taxService.GetProductPriceAsync(product, (await priceCalculationService.GetFinalPriceAsync(product, customer, store)).finalPrice))
                                .price, currency), true, currency),
                    OldPrice = smartCampaignSettings.edit_109
                        ? await priceFormatter.FormatPriceAsync((await priceCalculationService.GetFinalPriceAsync(product, customer, store, null, includeDiscounts: false)).finalPrice, true, true)
                        : await priceFormatter.FormatPriceAsync(
                            await currencyService.ConvertFromPrimaryStoreCurrencyAsync((await taxService.GetProductPriceAsync(product, product.OldPrice)).price, currency), true,
                            currency)
                },
            };

            // Most recent review
            var productReviews = await productReviewService.GetAllProductReviewsAsync(productId: product.Id, approved: true, storeId: store.Id, pageSize: 3);
            // pageSize 3 caps the copied reviews at three approved ones for this store, and only
            // their rating and UTC creation time are kept.
            foreach (var pr in productReviews)
            {
                productModel.ReviewModel.Add(new ProductReviewModel
                {
                    Rating = pr.Rating,
                    CreatedOn = pr.CreatedOnUtc
                });
            };



            // Models are added in the order of the input list, so the table rows follow that
            // order.
            tableProducts.Add(productModel);
        }

        sb.Append("<p></p>");
        // A "Custom" template returns an empty string and discards the opening paragraph and all
        // product models built above. Any other value, including null, renders the table with
        // template id 87.
        if (template == "Custom")
            return string.Empty;
        else
            sb.Append(await TemplatesTable.MyTableTemplateAsync(87, storePath, tableProducts));



        // A closing empty paragraph is appended, so the table sits between two empty paragraphs in
        // the returned HTML.
        sb.Append("<p></p>");

        return sb.ToString();
    }
}
