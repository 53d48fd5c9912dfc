/*
 * Turns a customer request's attribute XML into one display string of "name : value" pieces,
 * joined by a separator. The parser supplies the attributes and, for each, its raw values. Each
 * value is formatted by the attribute's kind: a selected value is looked up by id, a file upload
 * is looked up as a download, and multiline or other text is used directly. Names are localized to
 * the current working language, and HTML encoding and file links are controlled by the caller's
 * flags.
 */
using System.Net; 
using System.Text; 
using MelveVo.Plugin.Misc.CustomerRequests.Domain; 
using Microsoft.AspNetCore.Http;
using Nop.Core; 
using Nop.Core.Domain.Catalog; 
using Nop.Core.Domain.Media; 
using Nop.Services.Html; 
using Nop.Services.Localization; 
using Nop.Services.Media;

namespace MelveVo.Plugin.Misc.CustomerRequests.Services;

/// <summary>
/// Holds only injected services, so one instance can format any request type's XML without carrying
/// state between calls.
/// </summary>
public class RequestTypeAttributeFormatter : IRequestTypeAttributeFormatter
{
    private readonly IWorkContext _workContext;
    private readonly ICustomerRequestService _customerRequestService;
    private readonly IDownloadService _downloadService;
    private readonly IRequestTypeAttributeParser _requestTypeAttributeParser;
    private readonly ILocalizationService _localizationService;
    private readonly IWebHelper _webHelper;
    private readonly IHtmlFormatter _htmlFormatter;
    public RequestTypeAttributeFormatter(IWorkContext workContext, ICustomerRequestService customerRequestService, IDownloadService downloadService, IRequestTypeAttributeParser requestTypeAttributeParser, ILocalizationService localizationService, IWebHelper webHelper, IHtmlFormatter htmlFormatter)
    {
        _workContext = workContext;
        _customerRequestService = customerRequestService;
        _downloadService = downloadService;
        _requestTypeAttributeParser = requestTypeAttributeParser;
        _localizationService = localizationService;
        _webHelper = webHelper;
        _htmlFormatter = htmlFormatter;
    }

    /// <summary>
    /// Formats attributes
    /// </summary>
    /// <param name="requestType">Request Type</param>
    /// <param name="attributesXml">Attributes in XML format</param>
    /// <param name="separator">Separator</param>
    /// <param name="htmlEncode">A value indicating whether to encode (HTML) values</param>
    /// <param name="allowHyperlinks">A value indicating whether to HTML hyperink tags could be rendered (if required)</param>
    /// <returns>Attributes</returns>
    public virtual async Task<string> FormatAttributesAsync(RequestType requestType, string attributesXml, string separator = "<br />", bool htmlEncode = true, bool allowHyperlinks = true)
    {
        // Collects the formatted pieces across both loops so that separators can be placed between
        // pieces from different attributes.
        var result = new StringBuilder();
        
        // Attributes come from the XML itself, so only attributes present in the XML are
        // formatted.
        var attributes = await _requestTypeAttributeParser.ParseRequestTypeAttributesAsync(attributesXml);
        for (var i = 0; i < attributes.Count; i++)
        {
            var attribute = attributes[i];
            // Values are re-read from the same XML by attribute id, so one attribute can yield
            // several pieces, each handled on its own.
            var valuesStr = await _requestTypeAttributeParser.ParseValuesAsync(attributesXml, attribute.Id);

            for (var j = 0; j < valuesStr.Count; j++)
            {
                var valueStr = valuesStr[j];
                var formatted = "";
                // Attributes without predefined values store their content in the XML value
                // itself, whether as text or as a file reference.
                if (!attribute.ShouldHaveValues())
                {
                    //no values

                    if (attribute.AttributeControlType == AttributeControlType.MultilineTextbox)
                    {
                        //multiline textbox
                        string attributeName = await _localizationService.GetLocalizedAsync(attribute, x => x.Name, (await _workContext.GetWorkingLanguageAsync()).Id);

                        //encode (if required)
                        attributeName = (htmlEncode) ? WebUtility.HtmlEncode(attributeName ?? string.Empty) : attributeName;
                        // The multiline value passes through the HTML formatter rather than
                        // WebUtility.HtmlEncode, so the htmlEncode flag affects only the attribute
                        // name here.
                        formatted = $"{attributeName} : {_htmlFormatter.FormatText(valueStr, false, true, false, false, false, false)}";
                    }
                    else if (attribute.AttributeControlType == AttributeControlType.FileUpload)
                    {
                        //file upload
                        Guid.TryParse(valueStr, out var downloadGuid);
                        var download = await _downloadService.GetDownloadByGuidAsync(downloadGuid);
                        // When no download matches, formatted stays empty and the piece is dropped
                        // further down.
                        if (download != null)
                        {
                            // When the file name is null, the download GUID is used in its place,
                            // and the extension is appended either way, for example Filename
                            // "report" and Extension ".pdf" give "report.pdf".
                            var fileName = $"{download.Filename ?? download.DownloadGuid.ToString()}{download.Extension}";

                            //encode (if required)
                            fileName = htmlEncode ? WebUtility.HtmlEncode(fileName) : fileName;
                            // The file name is encoded before it is placed inside the anchor, so
                            // link text follows the same htmlEncode choice as plain text.
                            var attributeText = !allowHyperlinks
                                ? fileName
                                : $"""
                                   <a href="{_webHelper.GetStoreLocation(false)}download/getfileupload/?downloadId={download.DownloadGuid}" class="fileuploadattribute">{fileName}</a>
                                   """;

                            // The name is looked up only after a download is found, which avoids a
                            // localization call for values that are dropped.
                            string attributeName = await _localizationService.GetLocalizedAsync(attribute, x => x.Name, (await _workContext.GetWorkingLanguageAsync()).Id);

                            //encode (if required)
                            attributeName = htmlEncode ? WebUtility.HtmlEncode(attributeName) : attributeName;
                            formatted = $"{attributeName} : {attributeText}";
                        }
                    }
                    else
                    {
                        //other attributes (textbox, datepicker)
                        string attributeName = await _localizationService.GetLocalizedAsync(attribute, x => x.Name, (await _workContext.GetWorkingLanguageAsync()).Id);

                        //encode (if required)
                        attributeName = htmlEncode ? WebUtility.HtmlEncode(attributeName) : attributeName;
                        // The raw value is encoded in place, which is why valueStr is reassigned
                        // rather than copied.
                        valueStr = htmlEncode ? WebUtility.HtmlEncode(valueStr) : valueStr;
                        formatted = $"{attributeName} : {valueStr}";
                    }
                }
                else
                {
                    //attributes with values

                    if (!int.TryParse(valueStr, out var attributeValueId))
                        continue;

                    // Values that are not integers or whose id has no stored value are skipped
                    // with continue, and they add neither text nor a separator.
                    var attributeValue = await _customerRequestService.GetRequestTypeAttributeValueByIdAsync(attributeValueId);
                    if (attributeValue == null)
                        continue;

                    //attribute name
                    string attributeName = await _localizationService.GetLocalizedAsync(attribute, x => x.Name, (await _workContext.GetWorkingLanguageAsync()).Id);

                    //attribute value name
                    string valueName = await _localizationService.GetLocalizedAsync(attributeValue, x => x.Name, (await _workContext.GetWorkingLanguageAsync()).Id);

                    //encode (if required)
                    if (htmlEncode)
                    {
                        // The attribute name and the value name are encoded together, so the two
                        // halves of the piece are never mixed encoded and unencoded.
                        attributeName = WebUtility.HtmlEncode(attributeName);
                        valueName = WebUtility.HtmlEncode(valueName);
                    }
                    formatted = $"{attributeName} : {valueName}";
                }
                // Only non-empty pieces reach the output, so dropped values leave nothing behind.
                if (!string.IsNullOrEmpty(formatted))
                {
                    if (i != 0 || j != 0)
                        result.Append(separator);
                    result.Append(formatted);
                }
            }
        }

        // With no attributes, or with every value dropped, the result is an empty string.
        return result.ToString();
    }

}
