/*
 * Task runner contract: IsRunning reports whether a job is in progress; the other methods start
 * import, simple import, update, or tasks named by type and key.
 */
using MelveVo.Plugin.Misc.PriceManager.Domain;

namespace MelveVo.Plugin.Misc.PriceManager.Service
{
    public interface IAsyncRunner
    {
        bool IsRunning();
        void RunTaskSimpleImportAsync(SimpleImportCondition condition, string impotrFileData);
        void RunTaskImportAsync(ImportCondition condition, string impotrFileData);
        void RunTaskUpdateAsync(UpdateCondition condition);
        void RunTaskSync(string typetask, string taskkey);
    }
}
