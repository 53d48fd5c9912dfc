/*
 * Price operations contract: updates and imports take condition objects, imports also take file
 * data as a string, and export writes into a given stream; all return int and the service is
 * disposable.
 */
using System.IO;
using MelveVo.Plugin.Misc.PriceManager.Domain;

namespace MelveVo.Plugin.Misc.PriceManager.Service
{
    public interface IPriceManagerService : System.IDisposable
    {
        int UpdatePrice(UpdateCondition massUpdateCondition);
        int ImportPrice(string importFileData, ImportCondition importCondition);
        int SimpleImportPrice(string importFileData, SimpleImportCondition importCondition);
        int ExportPrice(Stream stream, ExportCondition exportCondition);
    }
}
