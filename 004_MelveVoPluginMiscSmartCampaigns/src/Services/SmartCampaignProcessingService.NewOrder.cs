/*
 * Decides whether a newly seen order should trigger a smart campaign and writes a trace of each
 * step to a log buffer. An order is turned away early if it is older than a NotPaidOrder campaign
 * that does not cover existing orders, if the campaign already queued a message for it, or if its
 * email fails the customer email filter. Otherwise the campaign's product list is matched against
 * the order items, in "And" mode or any-product mode. The same part also keeps the store's email
 * redirects in fields and reads campaign products through the static cache.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using MelveVo.Plugin.Misc.SmartCampaigns.Infrastructure.Cache;

using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;

using System.Text;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services;

/// <summary>
/// Represents the SmartCampaign processing service implementation
/// </summary>
public partial class SmartCampaignProcessingService : ISmartCampaignProcessingService
{
    #region Methods

    /// <summary>
    /// Processing order
    /// </summary>
    /// <param name="smartCampaign">SmartCampaign</param>
    /// <param name="order">Order</param>
    /// <param name="email">Email</param>
    /// <returns>Task</returns>
    public async Task<bool> ProcessingNewOrderAsync(SmartCampaign smartCampaign, Order order, string email)
    {
        var resultLog = new StringBuilder();

        // The header line goes into every log entry written by this call, so each trace can be
        // tied to its campaign, order and email.
        resultLog.AppendLine( $"----- smartCampaign ID:{smartCampaign.Id}; orderId:{order.Id}; Email:{email}");

        if (smartCampaign.SmartCampaignType == SmartCampaignType.NotPaidOrder && !smartCampaign.ForExistingOrders)
        {
            // Orders placed before the campaign was created are ignored for this campaign type.
            // Each early exit writes its log at once, before returning.
            if (smartCampaign.CreatedOnUtc > order.CreatedOnUtc)
            {
                resultLog.AppendLine("Filter for new orders ignored");
                await LogMessageAsync(resultLog.ToString());
                return false;
            }
        }

        // Any queue entry for this campaign and order means it was already handled, which keeps
        // one order from being queued twice.
        var messagesQueue = await _smartCampaignService.GetMessageQueuesBySmartCampaignIdAsync(smartCampaign.Id, order.Id);

        if(messagesQueue.Any())
        {
            resultLog.AppendLine("order exists in queue");
            await LogMessageAsync(resultLog.ToString());
            return false;
        }

        // AdminAfterOrderPaid campaigns skip the customer email filter entirely.
        if (smartCampaign.SmartCampaignType != SmartCampaignType.AdminAfterOrderPaid)
        {
            var customerEmailFilterResult = await CheckCustomerEmailFilterAsync(smartCampaign, email, order, order.StoreId);

            if (!customerEmailFilterResult)
            {
                resultLog.AppendLine("IgnoreCaseEmails");
                await LogMessageAsync(resultLog.ToString());
                return false;
            }
        }

        var isValid = false;
        if (smartCampaign.ForAllProduct)
        {
            isValid = true;
        }
        else
        {
            var smartCampaignProducts = await GetSmartCampaignProductsBySmartCampaignIdAsync(smartCampaign);

            var orderItems = await _orderService.GetOrderItemsAsync(order.Id);

            // True only when the campaign's condition is "And", compared without regard to case.
            // Any other value means one matching product is enough.
            var orAndCondition = string.Equals(smartCampaign.FiltersConditionBetweenProducts, "And", StringComparison.OrdinalIgnoreCase);
            
            resultLog.AppendLine($"Or condition = {orAndCondition}");

            foreach (var scp in smartCampaignProducts)
            {
                resultLog.AppendLine($"ProductId: scp.ProductId= {scp.ProductId}, AttributesXml= { scp.AttributesXml}");
            }

            // Holds the match result for the current campaign product. After the loop it is the
            // final answer in "And" mode. If the product list is empty, it stays false.
            bool cnahgedAndResult = false;
            foreach (var scp in smartCampaignProducts)
            {
                cnahgedAndResult = false;
                foreach (var orderItem in orderItems)
                {
                    // An order item matches when its product id is the same and either the
                    // campaign product has no attributes or the attribute parser finds the two
                    // attribute sets equal.
                    if (orderItem.ProductId == scp.ProductId)
                    {
                        //если scp.AttributesXml == empty or whitespace, то пропускаем сравнение атрибутов orderItem и scp.
                        if (string.IsNullOrWhiteSpace(scp.AttributesXml))
                        {
                            cnahgedAndResult = true;
                            break;
                        }

                        //и сравниваем атрибуты orderItem и scp
                        if (await _productAttributeParser.AreProductAttributesEqualAsync(orderItem.AttributesXml, scp.AttributesXml, false, true))
                        {
                            cnahgedAndResult = true;
                            break;
                        }
                    }

                    // This check runs for every order item with attributes, whatever its product
                    // id. An attribute value of type AssociatedToProduct that points at the
                    // campaign product also counts as a match.
                    if (!string.IsNullOrWhiteSpace(orderItem.AttributesXml))
                    {
                        resultLog.AppendLine($"orderItem.AttributesXml= {orderItem.AttributesXml}");

                        var productAttributeValues = await _productAttributeParser.ParseProductAttributeValuesAsync(orderItem.AttributesXml);
                        foreach(var pav in productAttributeValues)
                        {
                            resultLog.AppendLine($"productAttributeValues.AssociatedProductId: { pav.AssociatedProductId}, pav.AttributeValueType: {pav.AttributeValueType}, this product id: {scp.ProductId}");
                            if (pav.AttributeValueType == AttributeValueType.AssociatedToProduct)
                                if (scp.ProductId == pav.AssociatedProductId)
                                {
                                    cnahgedAndResult = true;
                                    break;
                                }
                        }
                        // Ends the scan of order items as soon as the associated-product check
                        // finds a match.
                        if (cnahgedAndResult)
                            break;
                    }
                }

                // In any-product mode the first matched campaign product makes the order valid and
                // stops the loop.
                if (!orAndCondition && cnahgedAndResult)
                {
                    isValid = true;
                    break;
                }

                // In "And" mode the first unmatched product stops the loop, leaving the flag
                // false. For example, with products A and B and an order holding only A: A
                // matches, B does not, so isValid ends up false.
                if (orAndCondition && !cnahgedAndResult)
                    break;
            }

            if (orAndCondition)
                isValid = cnahgedAndResult;
        }        
        resultLog.AppendLine($"isValid = {isValid}");

        // The final trace is written only when the log flag is set, unlike the early exits above.
        if (log)
            await LogMessageAsync(resultLog.ToString());

        return isValid;
    }

    /// <summary>
    /// Loads the email redirects of the store
    /// </summary>
    /// <param name="storeId">Store identifier</param>
    /// <returns>Task</returns>
    private async Task PrepareEmailRedirectsAsync(int storeId)
    {
        // The redirects are reloaded only when none are held yet or the store changes. A null
        // result is replaced by an empty dictionary, so the next call for the same store skips the
        // reload.
        if (emailRedirects != null && this.storeId == storeId)
            return;

        emailRedirects = await _emailRedirectService.GetAllEmailRedirectsDictionaryAsync(storeId) ?? new Dictionary<string, string>();
        this.storeId = storeId;
    }

    /// <summary>
    /// Gets the products of the SmartCampaign
    /// </summary>
    /// <param name="smartCampaign">SmartCampaign</param>
    /// <returns>SmartCampaign products</returns>
    private async Task<IList<SmartCampaignProduct>> GetSmartCampaignProductsBySmartCampaignIdAsync(SmartCampaign smartCampaign)
    {
        // The products are cached under a key built from the campaign id, so repeated orders for
        // the same campaign do not query the database again.
        var cacheKey = _staticCacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.SmartCampaign_Products_CacheKey, smartCampaign.Id);

        return await _staticCacheManager.GetAsync(cacheKey, async () =>
            await _smartCampaignService.GetSmartCampaignProductBySmartCampaignIdAsync(smartCampaign.Id));
    }

    #endregion
}
