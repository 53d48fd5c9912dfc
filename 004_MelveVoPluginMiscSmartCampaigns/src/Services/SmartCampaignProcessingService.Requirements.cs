/*
 * Decides whether a smart campaign's requirement tree holds for one shopper, given an email, an
 * optional customer and an optional order in one store. The method walks a list of requirements
 * and recurses into groups. Each leaf reads a value from the order, the customer, their addresses
 * or attributes, their completed order history, reward points or products. That value goes, with
 * the requirement's operator and expected value, to CompareRequirementValue, and leaf results
 * combine under the group's And/Or rule with early exit. When _showLog is set, a text trace of
 * each requirement and its outcome is built up and written through LogMessageAsync.
 */
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Caching;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Events;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using System.Threading.Tasks;
using Nop.Services.Orders;
using Nop.Services;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Tax;
using Nop.Services.Attributes;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services
{
    public partial class SmartCampaignProcessingService : ISmartCampaignProcessingService
    {
        /// <summary>
        /// Returns the combined outcome of requirements under groupInteractionType. The variable
        /// result holds the outcome of the last requirement evaluated, and that is what comes back.
        /// With And the loop stops at the first false, and with Or at the first true; if neither
        /// happens, the last requirement's result is returned. An empty list returns false, even
        /// for And. Example: And over true, false, true stops at the second and returns false; Or
        /// over false, true stops at the second and returns true.
        /// </summary>
        public async Task<bool> GetValidationResultAsync(SmartCampaign smartCampaign, IList<RequirementForCaching> requirements, GroupInteractionType groupInteractionType, string email, Customer customer, Order order, int storeId)
        {
            bool result = false;

            // The builder is never cleared, so each message logged at the end of an iteration also
            // repeats the lines of every earlier requirement in this call. Recursive calls for
            // groups build and log their own text separately.
            StringBuilder stringBuilder = new();
            // Holds the value read for the current leaf and is used only in the log line. It is
            // not reset between requirements, so a branch that never assigns it logs the value
            // left by an earlier requirement.
            string requirementProperty = "";
            // Starts null and is both passed to and reassigned from GetOrderItemsByOrderAsync.
            // SpecificationAttributes and Product requirements later in the same call therefore
            // share whatever list that helper returns; a recursive group call starts again from
            // null.
            List<OrderItem> orderItems = null;
            foreach (var requirement in requirements)
            {
                // Reset for every requirement, so a leaf whose category, property or data source
                // does not apply counts as false.
                result = false;

                if (_showLog)
                    stringBuilder.AppendLine($"External requirement ID: {requirement.ExternalId}, Requirement ID: {requirement.Id}, Is Group: {requirement.IsGroup}, Category: {requirement.RequirementCategory}, Property: {requirement.RequirementProperty}, Operator: {requirement.RequirementOperator}, Value: {requirement.RequirementValue}, For all cart: {requirement.ForAllCart}");

                // A group's outcome comes from recursing over its children with the group's own
                // interaction type, or And when none is set. The single boolean returned is then
                // treated here exactly like a leaf result.
                if (requirement.IsGroup)
                {
                    result = await GetValidationResultAsync(smartCampaign, requirement.ChildRequirements, requirement.InteractionType ?? GroupInteractionType.And, email, customer, order, storeId);
                }
                else
                {
                    // DefaultRequirementGroup matches none of the branches below, so an unknown or
                    // malformed category leaves result false.
                    var requirementCategory = RequirementCategory.DefaultRequirementGroup;

                    try
                    {
                        // Enum.Parse throws on a null, empty or unrecognised name. The catch only
                        // logs the message and falls back, so one bad requirement does not abort
                        // the whole evaluation.
                        requirementCategory = (RequirementCategory)Enum.Parse(typeof(RequirementCategory), requirement.RequirementCategory);
                    }
                    catch (Exception ex)
                    {
                        if (_showLog)
                            stringBuilder.AppendLine($"External requirement ID: {requirement.ExternalId}, Requirement ID: {requirement.Id}, Category: {requirement.RequirementCategory}, Message: {ex.Message}");

                        requirementCategory = RequirementCategory.DefaultRequirementGroup;
                    }

                    // Both address categories read their property names from
                    // ShippingAddressOperators; only the source address differs between them.
                    if (requirementCategory is RequirementCategory.BillingAddress or RequirementCategory.ShippingAddress)
                    {
                        Address address = null;

                        // The order's stored addresses take precedence over the customer's current
                        // ones. With neither an order nor a customer, address stays null and every
                        // field read below yields null.
                        if (order != null)
                        {
                            // For a shipping requirement, an order without a shipping address
                            // passes id 0 to the lookup.
                            if (requirementCategory == RequirementCategory.BillingAddress)
                                address = await _addressService.GetAddressByIdAsync(order.BillingAddressId);
                            else
                                address = await _addressService.GetAddressByIdAsync(order.ShippingAddressId ?? 0);
                        }
                        else if (customer != null)
                        {
                            if (requirementCategory == RequirementCategory.BillingAddress)
                                address = await _customerService.GetCustomerBillingAddressAsync(customer);
                            else
                                address = await _customerService.GetCustomerShippingAddressAsync(customer);
                        }

                        // The property names the address field to read. A name that does not parse
                        // skips the whole block, so the requirement stays false.
                        if (Enum.TryParse(requirement.RequirementProperty, out ShippingAddressOperators addressCriterion))
                        {
                            string addressCriterionValue = null;

                            switch (addressCriterion)
                            {
                                case ShippingAddressOperators.Email:

                                    // Uses the address's email first and falls back to the
                                    // customer's account email when the address or its email is
                                    // null.
                                    string email_ = address?.Email;

                                    addressCriterionValue = email_ ?? customer?.Email;

                                    break;
                                case ShippingAddressOperators.City:

                                    string city = address?.City;

                                    addressCriterionValue = city;

                                    break;
                                case ShippingAddressOperators.CountryIsoCode:

                                    // Country and state/province are resolved from the address.
                                    // When none is found, the value stays null.
                                    var countryTwoLetter = await _countryService.GetCountryByAddressAsync(address);

                                    if (countryTwoLetter != null)
                                        addressCriterionValue = countryTwoLetter.TwoLetterIsoCode;

                                    break;
                                case ShippingAddressOperators.CountryName:

                                    var countryFull = await _countryService.GetCountryByAddressAsync(address);

                                    if (countryFull != null)
                                        addressCriterionValue = countryFull.Name;

                                    break;
                                case ShippingAddressOperators.ProvinceAbbreviation:
                                    var stateProvinceAbb = await _stateProvinceService.GetStateProvinceByAddressAsync(address);

                                    if (stateProvinceAbb != null)
                                        addressCriterionValue = stateProvinceAbb.Abbreviation;

                                    break;
                                case ShippingAddressOperators.ProvinceName:
                                    var stateProvinceFull = await _stateProvinceService.GetStateProvinceByAddressAsync(address);

                                    if (stateProvinceFull != null)
                                        addressCriterionValue = stateProvinceFull.Name;

                                    break;
                                case ShippingAddressOperators.ZipCode:

                                    string zip = address?.ZipPostalCode;

                                    addressCriterionValue = zip;

                                    break;
                            }

                            // A null value, such as a missing address, field, country or state, is
                            // not compared, and the requirement fails.
                            if (addressCriterionValue != null)
                                result = CompareRequirementValue(addressCriterionValue, requirement.RequirementValue, requirement.RequirementOperator);

                            requirementProperty = addressCriterionValue;
                        }
                    }
                    else if (requirementCategory == RequirementCategory.Order)
                    {
                        // Each order property yields a decimal from either the current order or
                        // the shopper's completed orders. A property name that does not parse
                        // leaves the requirement false.
                        if (Enum.TryParse(requirement.RequirementProperty, out OrderTotalOperators orderCriterion))
                        {
                            string orderCriterionValue = null;

                            decimal? criterion = null;

                            switch (orderCriterion)
                            {
                                case OrderTotalOperators.AllOrderTotal:
                                    // Sums OrderTotal over completed orders for this store and
                                    // email. The query also receives the campaign's start and end
                                    // dates.
                                    criterion = await GetOrderListAsync(storeId, email, new List<int> { (int)OrderStatus.Complete }, null, 0, 0, smartCampaign.StartDateTimeUtc, smartCampaign.EndDateTimeUtc).SumAsync(o => o.OrderTotal);
                                    break;
                                case OrderTotalOperators.OrderSubTotal:

                                    // Without a current order, the completed order with the
                                    // highest tax-inclusive subtotal from the same query stands
                                    // in. This holds even when the tax-exclusive subtotal is the
                                    // one compared below.
                                    var subTotalOrder = order;

                                    if (subTotalOrder == null)
                                        subTotalOrder = await GetOrderListAsync(storeId, email, new List<int> { (int)OrderStatus.Complete }, null, 0, 0, smartCampaign.StartDateTimeUtc, smartCampaign.EndDateTimeUtc).OrderByDescending(o => o.OrderSubtotalInclTax).FirstOrDefaultAsync();

                                    if (subTotalOrder != null)
                                    {
                                        // Tax-inclusive only when the order was shown to the
                                        // customer including tax and the store does not force tax
                                        // exclusion from subtotals; otherwise tax-exclusive.
                                        // Example: an IncludingTax order with the setting off uses
                                        // OrderSubtotalInclTax, and the same order with the
                                        // setting on uses OrderSubtotalExclTax.
                                        if (subTotalOrder.CustomerTaxDisplayType == TaxDisplayType.IncludingTax && !_taxSettings.ForceTaxExclusionFromOrderSubtotal)
                                            criterion = subTotalOrder.OrderSubtotalInclTax;
                                        else
                                            criterion = subTotalOrder.OrderSubtotalExclTax;
                                    }

                                    break;
                                case OrderTotalOperators.OrderTotal:

                                    var totalOrder = order;

                                    // Without a current order, the completed order with the
                                    // largest OrderTotal is used.
                                    if (totalOrder == null)
                                        totalOrder = await GetOrderListAsync(storeId, email, new List<int> { (int)OrderStatus.Complete }, null, 0, 0, smartCampaign.StartDateTimeUtc, smartCampaign.EndDateTimeUtc).OrderByDescending(o => o.OrderTotal).FirstOrDefaultAsync();

                                    if (totalOrder != null)
                                        criterion = totalOrder.OrderTotal;

                                    break;
                                case OrderTotalOperators.NumberOfOrders:
                                    // The count of completed orders from the same query becomes
                                    // the decimal compared against the requirement value.
                                    criterion = await GetOrderListAsync(storeId, email, new List<int> { (int)OrderStatus.Complete }, null, 0, 0, smartCampaign.StartDateTimeUtc, smartCampaign.EndDateTimeUtc).CountAsync();
                                    break;

                                case OrderTotalOperators.PointsBalance:

                                    // Reward points need a customer. Without one the balance
                                    // counts as 0, so the comparison still runs rather than
                                    // failing outright.
                                    if (customer != null)
                                    {
                                        criterion = await EngineContext.Current.Resolve<IRewardPointService>().GetRewardPointsBalanceAsync(customer.Id, storeId);
                                    }
                                    else
                                        criterion = 0;

                                    break;
                                case OrderTotalOperators.CustomValues:

                                    var customValuesOrder = order;

                                    // Custom values come from the current order or, failing that,
                                    // the completed order with the largest total. Its
                                    // CustomValuesXml is compared as text.
                                    if (customValuesOrder == null)
                                        customValuesOrder = await GetOrderListAsync(storeId, email, new List<int> { (int)OrderStatus.Complete }, null, 0, 0, smartCampaign.StartDateTimeUtc, smartCampaign.EndDateTimeUtc).OrderByDescending(o => o.OrderTotal).FirstOrDefaultAsync();

                                    if (customValuesOrder != null)
                                        orderCriterionValue = customValuesOrder.CustomValuesXml;

                                    break;
                            }

                            // Numeric properties are compared only when a value was found.
                            // CustomValues is compared even when its string is null, leaving that
                            // case to CompareRequirementValue.
                            if (orderCriterion != OrderTotalOperators.CustomValues)
                            {
                                if (criterion != null)
                                    result = CompareRequirementValue(criterion.Value, requirement.RequirementValue, requirement.RequirementOperator);
                            }
                            else
                                result = CompareRequirementValue(orderCriterionValue, requirement.RequirementValue, requirement.RequirementOperator);

                            // For CustomValues, criterion stays null, so the log shows an empty
                            // value rather than the XML.
                            requirementProperty = $"{criterion}";
                        }
                    }
                    else if (requirementCategory == RequirementCategory.CheckoutAttributes)
                    {
                        // Checkout attributes are read only from a given order. Without one, with
                        // empty XML, or with a blank property, the requirement fails.
                        string checkoutAttributesString = order?.CheckoutAttributesXml;

                        if (!string.IsNullOrEmpty(checkoutAttributesString) && !string.IsNullOrWhiteSpace(requirement.RequirementProperty))
                        {
                            var attributeParser = EngineContext.Current.Resolve<IAttributeParser<CheckoutAttribute, CheckoutAttributeValue>>();
                            var attributeService = EngineContext.Current.Resolve<IAttributeService<CheckoutAttribute, CheckoutAttributeValue>>();

                            var attrId = 0;

                            // RequirementProperty must hold the checkout attribute id. A
                            // non-numeric property, or an id not present in the order's XML, fails
                            // the requirement.
                            if (int.TryParse(requirement.RequirementProperty, out attrId))
                            {
                                var attributes = await attributeParser.ParseAttributesAsync(checkoutAttributesString);

                                var attribute = attributes.FirstOrDefault(a => a.Id == attrId);

                                if (attribute != null)
                                {
                                    // ParseValues returns every stored value for this attribute,
                                    // and the requirement holds as soon as any one of them
                                    // matches.
                                    var attributeValuesStr = attributeParser.ParseValues(checkoutAttributesString, attribute.Id);

                                    for (int i = 0; i < attributeValuesStr.Count; i++)
                                    {
                                        var attributeValueStr = attributeValuesStr[i];

                                        requirementProperty = attributeValueStr ?? "";

                                        // Attributes without predefined values store free text,
                                        // which is compared as is. The others store a value id,
                                        // which is resolved to its Name before comparison; an
                                        // unparsable or unknown id is skipped.
                                        if (!attribute.ShouldHaveValues)
                                        {
                                            result = CompareRequirementValue(attributeValueStr, requirement.RequirementValue, requirement.RequirementOperator);

                                            if (result) break;
                                        }
                                        else
                                        {
                                            if (int.TryParse(attributeValueStr, out int attributeValueId))
                                            {
                                                var attributeValue = await attributeService.GetAttributeValueByIdAsync(attributeValueId);

                                                if (attributeValue != null)
                                                {
                                                    result = CompareRequirementValue(attributeValue.Name, requirement.RequirementValue, requirement.RequirementOperator);

                                                    if (result) break;
                                                }
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                    else if (requirementCategory == RequirementCategory.SpecificationAttributes && order != null)
                    {
                        // Specification attributes are checked only for an order, and its items
                        // come through the shared orderItems list.
                        orderItems = await GetOrderItemsByOrderAsync(order, orderItems);

                        foreach (var orderItem in orderItems)
                        {
                            var product = await _productService.GetProductByIdAsync(orderItem.ProductId);

                            if (product != null)
                            {
                                // For each product, every specification attribute mapping is
                                // followed to its option and then to the option's attribute.
                                var psas = await _specificationAttributeService.GetProductSpecificationAttributesAsync(product.Id);

                                if (psas.Any())
                                {
                                    foreach (var psa in psas)
                                    {
                                        var so = await _specificationAttributeService.GetSpecificationAttributeOptionByIdAsync(psa.SpecificationAttributeOptionId);

                                        if (so != null)
                                        {
                                            var sa = await _specificationAttributeService.GetSpecificationAttributeByIdAsync(so.SpecificationAttributeId);

                                            if (sa != null)
                                            {
                                                var nSAO = 0;

                                                // RequirementProperty holds a specification
                                                // attribute id, and only options under that
                                                // attribute have their Name compared. Example: a
                                                // property of 12 compares the names of options whose
                                                // attribute Id is 12 and ignores all others.
                                                if (int.TryParse(requirement.RequirementProperty, out nSAO) && sa.Id == nSAO)
                                                {
                                                    requirementProperty = so.Name ?? "";

                                                    result = CompareRequirementValue(so.Name, requirement.RequirementValue, requirement.RequirementOperator);

                                                    // This break leaves only the option loop. The check
                                                    // after the loop then leaves the order item loop, so
                                                    // the first matching option on any item decides.
                                                    if (result) break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            if (result) break;
                        }
                    }
                    else if (requirementCategory == RequirementCategory.ShippingMethods)
                    {
                        // The initial value is overwritten by TryParse. A property that does not
                        // parse skips the block and leaves the requirement false.
                        var criterion = ShipmentMethodOperators.ShippingProvider;

                        if (Enum.TryParse(requirement.RequirementProperty, out criterion))
                        {
                            // Shipping data comes only from the order. Without one, the
                            // requirement fails.
                            if (order != null)
                            {
                                string criterionValue = null;

                                switch (criterion)
                                {
                                    // Compares the shipping rate computation method's system name,
                                    // while ShippingName compares the order's stored shipping
                                    // method text.
                                    case ShipmentMethodOperators.ShippingProvider:
                                        criterionValue = order.ShippingRateComputationMethodSystemName;
                                        break;
                                    case ShipmentMethodOperators.ShippingName:
                                        criterionValue = order.ShippingMethod;
                                        break;
                                }

                                // A null shipping field is not compared, so the requirement fails.
                                if (criterionValue != null)
                                    result = CompareRequirementValue(criterionValue, requirement.RequirementValue, requirement.RequirementOperator);

                                requirementProperty = criterionValue ?? "";
                            }
                        }
                    }
                    else if (requirementCategory == RequirementCategory.PaymentMethods)
                    {
                        // As with shipping, the initial value is replaced by TryParse, and a
                        // property that does not parse leaves the requirement false.
                        var criterion = PaymentMethodOperators.PaymentProvider;

                        if (Enum.TryParse(requirement.RequirementProperty, out criterion))
                        {
                            // Payment data comes only from the order, and only the payment method
                            // system name can be compared.
                            if (order != null)
                            {
                                string criterionValue = null;

                                switch (criterion)
                                {
                                    case PaymentMethodOperators.PaymentProvider:
                                        criterionValue = order.PaymentMethodSystemName;
                                        break;
                                }

                                if (criterionValue != null)
                                    result = CompareRequirementValue(criterionValue, requirement.RequirementValue, requirement.RequirementOperator);

                                requirementProperty = criterionValue ?? "";
                            }
                        }
                    }
                    else if (requirementCategory == RequirementCategory.CustomerAttributes)
                    {
                        // The attribute XML comes from the order's billing address, then its
                        // shipping address, then the customer's own attributes. The first one that
                        // is neither null nor empty wins.
                        string customCustomerAttributesString = "";

                        if (order != null)
                        {
                            var address = await _addressService.GetAddressByIdAsync(order.BillingAddressId);

                            // A missing billing address makes the string null, which the
                            // IsNullOrEmpty checks treat as empty, so the fallbacks still apply.
                            customCustomerAttributesString = address?.CustomAttributes;

                            if (string.IsNullOrEmpty(customCustomerAttributesString) && order.ShippingAddressId != null)
                            {
                                address = await _addressService.GetAddressByIdAsync(order.ShippingAddressId.Value);

                                customCustomerAttributesString = address?.CustomAttributes;
                            }
                        }

                        if (string.IsNullOrEmpty(customCustomerAttributesString) && customer != null)
                            customCustomerAttributesString = customer.CustomCustomerAttributesXML;

                        if (!string.IsNullOrEmpty(customCustomerAttributesString) && !string.IsNullOrWhiteSpace(requirement.RequirementProperty))
                        {
                            var attributeParser = EngineContext.Current.Resolve<IAttributeParser<CustomerAttribute, CustomerAttributeValue>>();
                            var attributeService = EngineContext.Current.Resolve<IAttributeService<CustomerAttribute, CustomerAttributeValue>>();

                            var attrId = 0;

                            // RequirementProperty must hold the customer attribute id. Matching
                            // then follows the same any-value rule as checkout attributes: free
                            // text is compared directly, and value ids are resolved to names.
                            if (int.TryParse(requirement.RequirementProperty, out attrId))
                            {
                                var attributes = await attributeParser.ParseAttributesAsync(customCustomerAttributesString);

                                var attribute = attributes.FirstOrDefault(a => a.Id == attrId);

                                if (attribute != null)
                                {
                                    var attributeValuesStr = attributeParser.ParseValues(customCustomerAttributesString, attribute.Id);

                                    for (int i = 0; i < attributeValuesStr.Count; i++)
                                    {
                                        var attributeValueStr = attributeValuesStr[i];

                                        requirementProperty = attributeValueStr ?? "";

                                        if (!attribute.ShouldHaveValues)
                                        {
                                            result = CompareRequirementValue(attributeValueStr, requirement.RequirementValue, requirement.RequirementOperator);

                                            if (result) break;
                                        }
                                        else
                                        {
                                            if (int.TryParse(attributeValueStr, out int attributeValueId))
                                            {
                                                var attributeValue = await attributeService.GetAttributeValueByIdAsync(attributeValueId);

                                                if (attributeValue != null)
                                                {
                                                    result = CompareRequirementValue(attributeValue.Name, requirement.RequirementValue, requirement.RequirementOperator);

                                                    if (result) break;
                                                }
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                    else if (requirementCategory == RequirementCategory.Product)
                    {
                        // Starts at the enum's default value, which TryParse replaces. A property
                        // that does not parse leaves the requirement false.
                        var criterion = new ProductOperators();

                        if (Enum.TryParse(requirement.RequirementProperty, out criterion))
                        {
                            result = false;

                            var products = new List<Product>();

                            // Products come from the order's items when an order is given,
                            // otherwise from the customer's shopping cart in this store. With
                            // neither source, the list is empty and the requirement fails.
                            if (order != null)
                            {
                                orderItems = await GetOrderItemsByOrderAsync(order, orderItems);

                                products = (await _productService.GetProductsByIdsAsync(orderItems.Select(o => o.ProductId).ToArray())).ToList();
                            }
                            else if (customer != null)
                            {
                                var cart = await _shoppingCartService.GetShoppingCartAsync(customer, ShoppingCartType.ShoppingCart, storeId);

                                products = (await _productService.GetProductsByIdsAsync(cart.Select(o => o.ProductId).ToArray())).ToList();
                            }

                            if (products.Any())
                            {
                                foreach (var product in products)
                                {
                                    // Null entries are skipped without affecting result.
                                    if (product == null)
                                        continue;

                                    switch (criterion)
                                    {
                                        case ProductOperators.Category:
                                            // Each category mapping's CategoryId, as text, is
                                            // compared in turn, and the first match ends the inner
                                            // loop.
                                            var productCategories = await _categoryService.GetProductCategoriesByProductIdAsync(product.Id, true);

                                            // A product with no categories reaches continue, which
                                            // moves on to the next product and skips the
                                            // ForAllCart check below. Such a product neither
                                            // passes nor fails the requirement, and result keeps
                                            // the previous product's value, or false if it was the
                                            // first.
                                            if (productCategories.Any())
                                            {
                                                foreach (var auto in productCategories)
                                                {
                                                    requirementProperty = auto.CategoryId.ToString();

                                                    result = CompareRequirementValue(requirementProperty, requirement.RequirementValue, requirement.RequirementOperator);

                                                    if (result) break;
                                                }
                                            }
                                            else
                                                continue;

                                            break;
                                        case ProductOperators.Manufacturer:

                                            // Manufacturers follow the category pattern: each
                                            // ManufacturerId is compared as text, and a product
                                            // with none is skipped the same way.
                                            var productManufacturers = await _manufacturerService.GetProductManufacturersByProductIdAsync(product.Id, true);

                                            if (productManufacturers.Any())
                                            {
                                                foreach (var auto in productManufacturers)
                                                {
                                                    requirementProperty = auto.ManufacturerId.ToString();

                                                    result = CompareRequirementValue(requirementProperty, requirement.RequirementValue, requirement.RequirementOperator);

                                                    if (result) break;
                                                }
                                            }
                                            else
                                                continue;

                                            break;
                                        case ProductOperators.Vendor:

                                            // The product's VendorId is compared as text.
                                            requirementProperty = product.VendorId.ToString();

                                            result = CompareRequirementValue(requirementProperty, requirement.RequirementValue, requirement.RequirementOperator);
                                            break;
                                    }

                                    // ForAllCart requires every checked product to match, so the
                                    // loop stops at the first failure. Otherwise any match
                                    // suffices, and the loop stops at the first success. Example:
                                    // a cart of A in category 5 and B in category 7, with a
                                    // comparison that accepts only 5. ForAllCart stops at B with
                                    // false; without it, the loop stops at A with true.
                                    if (requirement.ForAllCart)
                                    {
                                        if (!result)
                                            break;
                                    }
                                    else
                                    {
                                        if (result)
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }

                // Writes the accumulated trace once per requirement, including this requirement's
                // outcome and the value last read.
                if (_showLog)
                {
                    stringBuilder.AppendLine($"Result: {result}, addressCriterionValue: {requirementProperty}");

                    await LogMessageAsync(stringBuilder.ToString());
                }

                // Short-circuits the group: And stops at the first false and Or at the first true,
                // and the remaining requirements are never evaluated.
                if (result == false && groupInteractionType == GroupInteractionType.And)
                    break;
                else if (result == true && groupInteractionType == GroupInteractionType.Or)
                    break;
            }

            return result;
        }
    }
}
