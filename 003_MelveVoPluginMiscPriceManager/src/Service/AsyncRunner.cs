/*
 * Runs price imports and updates in two stages: an Async method stores the condition, saves any
 * import text to Result/result.txt under the plugin folder, and posts the condition with a new
 * task key to the store's RunTask URL. RunTaskSync then does the work, but only when given that
 * same key. The conditions and key live in instance fields, so a RunTask*Async call must come
 * before the matching RunTaskSync. The work runs under a named lock, and _finished is true while
 * it runs.
 */
using MelveVo.Plugin.Misc.PriceManager.Domain;
using MelveVo.Plugin.Misc.PriceManager.Logger;
using Nop.Core.Infrastructure;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Services.Logging;
using Nop.Services.Configuration;
using Nop.Core.Domain.Security;

namespace MelveVo.Plugin.Misc.PriceManager.Service
{
    public class AsyncRunner : IAsyncRunner
    {
        #region Private methods
        /// <summary>
        /// Each condition field is set by its Async method and read later by RunTaskSync, so the
        /// condition used is the one from the latest Async call of that type.
        /// </summary>
        private SimpleImportCondition _simpleimportcondition;
        private ImportCondition _importcondition;
        private UpdateCondition _updatecondition;

        private bool _finished = false;
        /// <summary>
        /// Holds the key from the latest post. RunTaskSync does nothing until this is set and
        /// matches.
        /// </summary>
        private string _taskkey;

        /// <summary>
        /// Overwrites the single shared result.txt, so the newest import text replaces any earlier
        /// text. Write errors are logged, not rethrown.
        /// </summary>
        private void FileCheckResult(string filecontent)
        {


            var dirName = Path.Combine(EngineContext.Current.Resolve<INopFileProvider>().MapPath(@"Plugins/MelveVo.PriceManager"), "Result");
            var filename = Path.Combine(dirName, "result.txt");
            try
            {
                if (!Directory.Exists(dirName))
                {
                    Directory.CreateDirectory(dirName);
                }
                File.WriteAllText(filename, filecontent);
            }
            catch (Exception ex)
            {
                EngineContext.Current.Resolve<ILogger>().Error(ex.Message, ex);
            }

        }

        private string GetHost()
        {
            string host = EngineContext.Current.Resolve<IStoreContext>().CurrentStore.Url;
            if (string.IsNullOrWhiteSpace(host))
            {
                return "";
            }
            host = host.ToLower().Trim();

            if (!EngineContext.Current.Resolve<IStoreContext>().CurrentStore.SslEnabled ||
                host.StartsWith("https://") || !EngineContext.Current.Resolve<ISettingService>().LoadSetting<SecuritySettings>(EngineContext.Current.Resolve<IStoreContext>().CurrentStore.Id).ForceSslForAllPages)
                return host;

            return host.Replace("http://", "https://");
        }

        private void RunTaskAsync(string typetask, NameValueCollection postData)
        {
            // The trailing slash is trimmed from the host so the path joins with exactly one
            // slash.
            var url = $"{GetHost().TrimEnd('/')}/plugins/MelveVo.PriceManager/RunTask/";
            postData.Add("typetask", typetask);
            // A new GUID replaces _taskkey on each post, so a key from an earlier post no longer
            // matches.
            postData.Add("taskkey", _taskkey = Guid.NewGuid().ToString());

            try
            {
                var client = EngineContext.Current.Resolve<System.Net.Http.IHttpClientFactory>().CreateClient();
                // The returned task is not awaited, so this method returns without waiting for the
                // endpoint to respond.
                client.PostAsync(new Uri(url), new System.Net.Http.FormUrlEncodedContent(postData.AllKeys.ToDictionary(k => k, k => postData[k])));
            }
            catch (Exception ex)
            {
                using (var scope = EngineContext.Current.Resolve<IServiceScopeFactory>().CreateScope())
                {
                    scope.ServiceProvider.GetRequiredService<ILogger>().Error(ex.Message, ex);
                }

                var logger = new AllaVex(true);
                logger.LogMessage("CatalogManager RunTaskAsync error: " + ex.Message);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns _finished, which is true only while a sync run is inside its locked work.
        /// </summary>
        public virtual bool IsRunning()
        {
            return _finished;
        }

        public virtual void RunTaskSimpleImportAsync(SimpleImportCondition condition, string impotrFileData)
        {
            if (!string.IsNullOrWhiteSpace(impotrFileData))
            {
                FileCheckResult(impotrFileData);
            }
            _simpleimportcondition = condition;
            NameValueCollection formFields = new NameValueCollection();
            // Reflection turns each public property of the condition into a form field of the same
            // name. A null value is sent as a null string.
            condition.GetType().GetProperties().ToList().ForEach(pi => formFields.Add(pi.Name, pi.GetValue(condition, null)?.ToString()));
            RunTaskAsync("SimpleImport", formFields);            
        }

        public virtual void RunTaskImportAsync(ImportCondition condition, string impotrFileData)
        {
            if (!string.IsNullOrWhiteSpace(impotrFileData))
            {
                FileCheckResult(impotrFileData);
            }
            _importcondition = condition;
            NameValueCollection formFields = new NameValueCollection();
            condition.GetType().GetProperties().ToList().ForEach(pi => formFields.Add(pi.Name, pi.GetValue(condition, null)?.ToString()));
            RunTaskAsync("Import", formFields);
        }

        public virtual void RunTaskUpdateAsync(UpdateCondition condition)
        {
            _updatecondition = condition;
            NameValueCollection formFields = new NameValueCollection();
            condition.GetType().GetProperties().ToList().ForEach(pi => formFields.Add(pi.Name, pi.GetValue(condition, null)?.ToString()));
            RunTaskAsync("Update", formFields);
        }
        /// <summary>
        /// Reads the import text from result.txt and runs a simple import with the given condition.
        /// It does not check a task key. Missing or blank file content makes it return before
        /// _finished is set.
        /// </summary>
        public virtual void RunTaskSyncSimpleImport(SimpleImportCondition condition)
        {

            string filecontent = "";
            var filename = Path.Combine(Path.Combine(EngineContext.Current.Resolve<INopFileProvider>().MapPath(@"Plugins/MelveVo.PriceManager"), @"Result"), @"result.txt");

            try
            {
                filecontent = File.ReadAllText(filename);
            }
            catch (Exception ex)
            {
                EngineContext.Current.Resolve<ILogger>().Error(ex.Message, ex);
            }

            if (string.IsNullOrWhiteSpace(filecontent))
            {
                return;
            }

            _finished = true;
            try
            {
                // The lock lasts 299 seconds, so a second run under the same lock name is blocked
                // for at most that long.
                var expireationTime = TimeSpan.FromSeconds(299);
                EngineContext.Current.Resolve<ILocker>()
                    .PerformActionWithLock("SimpleImport", expireationTime, () => { EngineContext.Current.Resolve<IPriceManagerService>().SimpleImportPrice(filecontent, condition); });

            }
            catch (Exception ex)
            {
                EngineContext.Current.Resolve<ILogger>().Error("Error SimpleImport: " + ex.Message, ex);
            }
            _finished = false;
        }

        public virtual void RunTaskSync(string typeimport, string taskkey)
        {
            // Returns without doing anything when no task was posted or the key differs from the
            // latest one.
            if (_taskkey == null || taskkey != _taskkey)
                return;

            string filecontent = "";
            // Only Update runs without file content. Every other type needs non-blank text in
            // result.txt, or the method returns.
            if (!typeimport.Equals("Update", StringComparison.InvariantCultureIgnoreCase))
            {
                var filename = Path.Combine(Path.Combine(EngineContext.Current.Resolve<INopFileProvider>().MapPath(@"Plugins/MelveVo.PriceManager"), "Result"), "result.txt");
                try
                {
                    filecontent = File.ReadAllText(filename);
                }
                catch (Exception ex)
                {
                    EngineContext.Current.Resolve<ILogger>().Error(ex.Message, ex);
                }

                if (string.IsNullOrWhiteSpace(filecontent))
                {
                    return;
                }
            }

            _finished = true;

            try
            {
                var expireationTime = TimeSpan.FromSeconds(299);
                // The lock name combines "Import" with the type as given, e.g. "ImportUpdate", so
                // different types do not block each other. Names differing only in letter case get
                // separate locks.
                EngineContext.Current.Resolve<ILocker>().PerformActionWithLock("Import" + typeimport, expireationTime, () =>
                {
                    var priceManagerService = EngineContext.Current.Resolve<IPriceManagerService>();
                    if (typeimport.Equals("simpleimport", StringComparison.InvariantCultureIgnoreCase))
                    {
                        priceManagerService.SimpleImportPrice(filecontent, _simpleimportcondition);
                    }
                    else if (typeimport.Equals("import", StringComparison.InvariantCultureIgnoreCase))
                    {
                        priceManagerService.ImportPrice(filecontent, _importcondition);
                    }
                    else
                    {
                        priceManagerService.UpdatePrice(_updatecondition);
                    }
                });                
            }
            catch (Exception ex)
            {
                EngineContext.Current.Resolve<ILogger>().Error("Error Import: " + ex.Message, ex);
            }

            // _finished is reset after the try/catch, so it becomes false again even when the
            // import throws and the error is logged.
            _finished = false;
        }

        #endregion
    }
}
