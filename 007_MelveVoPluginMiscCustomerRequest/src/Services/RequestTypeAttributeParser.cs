using System.Xml;
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.CustomerRequests.Services;

/// <summary>
/// Request type attribute parser
/// </summary>
public class RequestTypeAttributeParser : IRequestTypeAttributeParser
{
    /// <summary>
    /// Customer request type service
    /// </summary>
    private readonly ICustomerRequestService _customerRequestService;
    
    /// <summary>
    /// Localization service
    /// </summary>
    private readonly ILocalizationService _localizationService;

    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="customerRequestService">Customer request type service</param>
    /// <param name="localizationService">Localization service</param>
    public RequestTypeAttributeParser(ICustomerRequestService customerRequestService, 
        ILocalizationService localizationService)
    {
        _customerRequestService = customerRequestService;
        _localizationService = localizationService;
    }

    /// <summary>
    /// Parse request type attribute IDs from the XML 
    /// </summary>
    /// <param name="attributesXml">Request type attributes in XML format</param>
    /// <returns>Request type attribute IDs</returns>
    protected virtual IList<int> ParseRequestTypeAttributeIds(string attributesXml)
    {
        var ids = new List<int>();
        if (string.IsNullOrEmpty(attributesXml))
            return ids;

        try
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(attributesXml);

            var nodes = xmlDoc.SelectNodes(@"//Attributes/RequestTypeAttribute");
            foreach (XmlNode node in nodes)
            {
                if (node.Attributes != null && node.Attributes["ID"] != null)
                {
                    var str1 = node.Attributes["ID"].InnerText.Trim();
                    if (int.TryParse(str1, out var id)) ids.Add(id);
                }
            }
        }
        catch
            //error
        {
        }

        return ids;
    }

    /// <summary>
    /// Parse request type attributes from the XML 
    /// </summary>
    /// <param name="attributesXml">Request type attributes in XML format</param>
    /// <returns>Request type attributes</returns>
    public virtual async Task<IList<RequestTypeAttribute>> ParseRequestTypeAttributesAsync(string attributesXml)
    {
        var result = new List<RequestTypeAttribute>();
        if (string.IsNullOrEmpty(attributesXml))
            return result;

        var ids = ParseRequestTypeAttributeIds(attributesXml);
        foreach (var id in ids)
        {
            var attribute =  await _customerRequestService.GetRequestTypeAttributeByIdAsync(id);
            if (attribute != null) 
                result.Add(attribute);
        }

        return result;
    }

    /// <summary>
    /// Parse request type attribute values from the XML 
    /// </summary>
    /// <param name="attributesXml">Request type attributes in XML format</param>
    /// <returns>Request type attribute values</returns>
    public virtual async Task<IList<RequestTypeAttributeValue>> ParseRequestTypeAttributeValuesAsync(string attributesXml)
    {
        var values = new List<RequestTypeAttributeValue>();
        if (string.IsNullOrEmpty(attributesXml))
            return values;

        var attributes = await ParseRequestTypeAttributesAsync(attributesXml);
        foreach (var attribute in attributes)
        {
            if (!attribute.ShouldHaveValues()) continue;

            // values
            var attributeValuesStr = await ParseValuesAsync(attributesXml, attribute.Id);
            foreach (var str in attributeValuesStr)
            {
                if (string.IsNullOrEmpty(str) || !int.TryParse(str, out var attributeValueId)) continue;

                // select list
                var attributeValue = await _customerRequestService.GetRequestTypeAttributeValueByIdAsync(attributeValueId);
                if (attributeValue != null) values.Add(attributeValue);
            }
        }

        return values;
    }

    /// <summary>
    /// Get values from the attributes XML that are associated with the specified request type attribute
    /// </summary>
    /// <param name="attributesXml">Request type attributes in XML format</param>
    /// <param name="customerAttributeId">Request type attribute identifier</param>
    /// <returns>Request type attribute values</returns>
    public virtual Task<IList<string>> ParseValuesAsync(string attributesXml, int customerAttributeId)
    {
        var selectedValues = new List<string>();
        if (string.IsNullOrEmpty(attributesXml))
            return Task.FromResult<IList<string>>(selectedValues);

        try
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(attributesXml);

            var nodes = xmlDoc.SelectNodes(@"//Attributes/RequestTypeAttribute");
            foreach (XmlNode node in nodes)
            {
                if (node.Attributes == null || node.Attributes["ID"] == null)
                    continue;

                var str1 = node.Attributes["ID"].InnerText.Trim();
                if (!int.TryParse(str1, out var id))
                    continue;

                if (id != customerAttributeId) continue;

                var nodeValues = node.SelectNodes(@"RequestTypeAttributeValue/Value");
                foreach (var n in nodeValues!)
                {
                    var value = ((XmlNode)n).InnerText.Trim();
                    selectedValues.Add(value);
                }
            }
        }
        catch
        {
            //error
        }

        return Task.FromResult<IList<string>>(selectedValues);
    }

    /// <summary>
    /// Add request type attribute
    /// </summary>
    /// <param name="attributesXml">Request type attributes in XML format</param>
    /// <param name="ca">Request type attribute</param>
    /// <param name="value">Value</param>
    /// <returns>Updated result</returns>
    public virtual Task<string> AddRequestTypeAttributeAsync(string attributesXml, RequestTypeAttribute ca, string? value)
    {
        var result = string.Empty;
        try
        {
            var xmlDoc = new XmlDocument();
            if (string.IsNullOrEmpty(attributesXml))
            {
                var element1 = xmlDoc.CreateElement("Attributes");
                xmlDoc.AppendChild(element1);
            }
            else
            {
                xmlDoc.LoadXml(attributesXml);
            }

            var rootElement = (XmlElement)xmlDoc.SelectSingleNode(@"//Attributes")!;

            XmlElement? caElement = null;
            //find existing
            var nodes1 = xmlDoc.SelectNodes(@"//Attributes/RequestTypeAttribute")!;
            foreach (XmlNode node1 in nodes1)
            {
                if (node1.Attributes == null || node1.Attributes["ID"] == null)
                    continue;

                var str1 = node1.Attributes["ID"]?.InnerText.Trim();
                if (!int.TryParse(str1, out var id))
                    continue;

                if (id != ca.Id) continue;

                caElement = (XmlElement)node1;
                break;
            }

            //create new one if not found
            if (caElement == null)
            {
                caElement = xmlDoc.CreateElement("RequestTypeAttribute");
                caElement.SetAttribute("ID", ca.Id.ToString());
                rootElement.AppendChild(caElement);
            }

            var caValueElement = xmlDoc.CreateElement("RequestTypeAttributeValue");
            caElement.AppendChild(caValueElement);

            var ceValue = xmlDoc.CreateElement("Value");
            ceValue.InnerText = value;
            caValueElement.AppendChild(ceValue);

            result = xmlDoc.OuterXml;
        }
        catch
        {
            //error
        }

        return Task.FromResult(result);
    }

    /// <summary>
    /// Get required request type attribute warnings (attributes that are required, but not selected)
    /// </summary>
    /// <param name="attributesXml">Request type attributes in XML format</param>
    /// <param name="requestTypeId">Request type identifier</param>
    /// <returns>Request type attribute warnings (attributes that are required, but not selected)</returns>
    public virtual async Task<IList<string>> GetAttributeWarningsAsync(string attributesXml, int requestTypeId)
    {
        var warnings = new List<string>();

        //get selected request type attributes
        var attributes1 = await ParseRequestTypeAttributesAsync(attributesXml);

        //existing request type attributes
        var attributes2 = await _customerRequestService.GetRequestTypeAttributesByRequestTypeIdAsync(requestTypeId);
        foreach (var a2 in attributes2)
        {
            if (!a2.IsRequired) continue;

            //an attribute whose condition is not met is not asked for
            if (await IsConditionMetAsync(a2, attributesXml) == false) continue;

            var found = false;
            //selected attributes
            foreach (var a1 in attributes1)
            {
                if (a1.Id != a2.Id) continue;

                var attributeValuesStr = await ParseValuesAsync(attributesXml, a1.Id);
                foreach (var str1 in attributeValuesStr)
                {
                    if (string.IsNullOrEmpty(str1.Trim())) continue;

                    found = true;
                    break;
                }
            }

            if (found) continue;

            var errorMessage = string.Format(
                await _localizationService.GetResourceAsync("request.warningnotitemsselected"),
                await _localizationService.GetLocalizedAsync(a2, x => x.Name));
            warnings.Add(errorMessage);
        }

        return warnings;
    }

    /// <summary>
    /// Check whether condition of some attribute is met (if specified). Return "null" if not condition is specified.
    /// </summary>
    /// <param name="attribute">Request type attribute to check.</param>
    /// <param name="selectedAttributesXml">Request type attribute.</param>
    /// <returns>Result.</returns>
    public virtual async Task<bool?> IsConditionMetAsync(RequestTypeAttribute attribute,
        string selectedAttributesXml)
    {
        if (attribute == null)
            throw new ArgumentNullException(nameof(attribute));

        var conditionAttributeXml = attribute.ConditionAttributeXml;
        if (string.IsNullOrEmpty(conditionAttributeXml))
            //no condition
            return null;

        //parse request type attributes
        var conditionAttributes = await ParseRequestTypeAttributesAsync(conditionAttributeXml);
        var dependOnAttribute = conditionAttributes.FirstOrDefault();
        if (dependOnAttribute == null) return true;

        var valuesThatShouldBeSelected = (await ParseValuesAsync(conditionAttributeXml, dependOnAttribute.Id))
            .Where(x => !string.IsNullOrEmpty(x))
            .ToList();
        
        //load selected values
        var selectedValues = await ParseValuesAsync(selectedAttributesXml, dependOnAttribute.Id);

        if (valuesThatShouldBeSelected.Count != selectedValues.Count)
            return false;

        //compare values
        var allFound = true;
        foreach (var t1 in valuesThatShouldBeSelected)
        {
            var found = false;
            foreach (var t in selectedValues)
                if (t1 == t)
                    found = true;

            if (!found)
                allFound = false;
        }

        return allFound;
    }
}
