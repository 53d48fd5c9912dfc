/*
 * Declares how a request type's attribute XML becomes a string; by default the separator is "<br
 * />", and htmlEncode and allowHyperlinks are true.
 */
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.CustomerRequests.Domain;

namespace MelveVo.Plugin.Misc.CustomerRequests.Services;

public interface IRequestTypeAttributeFormatter
{
    Task<string> FormatAttributesAsync(RequestType requestType, string attributesXml,
        string separator = "<br />", bool htmlEncode = true, bool allowHyperlinks = true);
}
