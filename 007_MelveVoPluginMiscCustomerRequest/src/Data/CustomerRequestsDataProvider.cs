/*
 * Runs SQL scripts from the plugin's Data\Scripts folder against the nopCommerce database during
 * install, uninstall and update. A script file is read from disk, and its text is handed to the
 * active data provider when that provider is MS SQL or MySQL. A missing file gives empty text,
 * which is skipped. Update refreshes locale resources before applying any version-specific script.
 */
using System.Text;

using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Data.DataProviders;

using MelveVo.Plugin.Misc.CustomerRequests.Logger;

namespace MelveVo.Plugin.Misc.CustomerRequests.Data
{
    public class CustomerRequestsDataProvider
    {
        private readonly INopDataProvider _nopDataProvider;
        private readonly INopFileProvider _fileProvider;

        public CustomerRequestsDataProvider(INopDataProvider nopDataProvider, INopFileProvider fileProvider)
        {
            _nopDataProvider = nopDataProvider;
            _fileProvider = fileProvider;
        }

        private string GetScriptContent(string scriptName)
        {
            // The path is built from PluginLog.Folder plus Data\Scripts and the script name, then
            // mapped to a physical path by the file provider.
            var fileName = _fileProvider.MapPath(PluginLog.Folder + @"\Data\Scripts\" + scriptName);
            if (!_fileProvider.FileExists(fileName))
            {
                // Empty text makes ExecuteSql return without running anything, so a missing script
                // file does not raise an error here.
                return "";
            }
            var sqlScript = _fileProvider.ReadAllText(fileName, Encoding.Default);
            return sqlScript;
        }

        private void ExecuteSql(string sql)
        {
            // Blank or whitespace-only script text is never sent to the database.
            if (string.IsNullOrWhiteSpace(sql))
            {
                return;
            }
            // Only the MS SQL and MySQL providers get the script; for any other provider nothing
            // is executed.
            if (_nopDataProvider is MsSqlNopDataProvider)
            {
                ((MsSqlNopDataProvider)_nopDataProvider).ExecuteSqlScript(sql);
            }
            else if (_nopDataProvider is MySqlNopDataProvider)
            {
                ((MySqlNopDataProvider)_nopDataProvider).ExecuteSqlScript(sql);
            }
        }

        private void ExecuteScript(string scriptName)
        {
            var sql = GetScriptContent(scriptName);
            ExecuteSql(sql);
        }

        private void CreateCustomerRequestsTable()
        {
        }
        private void DropPlugin()
        {
        }

        public void Install()
        {
            CreateCustomerRequestsTable();
        }
        public void Uninstall()
        {
            string scriptName = "";
            // Only MS SQL has an uninstall script; for other providers scriptName stays empty and
            // no script runs.
            if (_nopDataProvider is MsSqlNopDataProvider)
            {
                scriptName = "UninstallPlugin.sql";
            }
            if (!string.IsNullOrWhiteSpace(scriptName))
            {
                ExecuteScript(scriptName);
            }
            DropPlugin();
        }
        public void Update(int version)
        {
            // Locale resources are refreshed on every update, whatever the version number.
            var installLocaleResources = new InstallLocaleResources(PluginLog.Folder + @"\Data\Locales", false);
            installLocaleResources.Update(); //add new locale resources

            // Each case matches one exact version; for example 208 runs Update_2.0.8.sql, while
            // any other value runs no script.
            switch (version)
            {
                case 208:
                    ExecuteScript("Update_2.0.8.sql");
                    CreateCustomerRequestsTable();
                    break;

                default:
                    break;
            }
        }
    }
}
