/*
 * Declares how attribute XML is parsed into attributes, values or strings, extended with one
 * attribute value, checked for warnings per request type, and tested against conditions.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.CustomerRequests.Domain;

namespace MelveVo.Plugin.Misc.CustomerRequests.Services;

public interface IRequestTypeAttributeParser
{
    Task<IList<RequestTypeAttribute>> ParseRequestTypeAttributesAsync(string attributesXml);

    Task<IList<RequestTypeAttributeValue>> ParseRequestTypeAttributeValuesAsync(string attributesXml);

    Task<IList<string>> ParseValuesAsync(string attributesXml, int customerAttributeId);

    Task<string> AddRequestTypeAttributeAsync(string attributesXml, RequestTypeAttribute ca, string value);

    Task<IList<string>> GetAttributeWarningsAsync(string attributesXml, int requestTypeId);

    /// <summary>
    /// Returns a nullable bool, so callers must handle a null outcome as well as true and false.
    /// </summary>
    Task<bool?> IsConditionMetAsync(RequestTypeAttribute attribute, string selectedAttributesXml);
}
