/*
 * Runs SQL script files from the plugin's Resources folder during install, uninstall and update,
 * and only when the active data provider is MsSqlNopDataProvider. Each public method picks file
 * names and passes them to ExecuteSqlFile, which reads the text with ReadSql and runs it with
 * ExecuteScript. A missing file yields an empty script, which is skipped without error.
 * InstallAsync first runs the uninstall path and then installs data, so installing over existing
 * data starts from a cleared state.
 */
using System.Text;
using System.Threading.Tasks;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Data.DataProviders;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Data
{
    /// <summary>
    /// Represents plugin data provider
    /// </summary>
    public class SmartCampaignDataProvider
    {
        #region Ctor
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="nopDataProvider">Nop data provider</param>
        /// <param name="fileProvider">Nop file provider</param>
        public SmartCampaignDataProvider(INopDataProvider nopDataProvider
            , INopFileProvider fileProvider)
        {
            _nopDataProvider = nopDataProvider;
            _fileProvider = fileProvider;
        }
        #endregion


        #region Fields
        private readonly INopDataProvider _nopDataProvider;
        private readonly INopFileProvider _fileProvider;
        #endregion


        #region Private methods
               #region Read sql file
        /// <summary>
        /// Read sql file
        /// </summary>
        /// <param name="file">File name</param>
        /// <returns>Sql query</returns>
        private async Task<string> ReadSql(string file)
        {
            // The path is built from PluginLog.Folder with backslash separators before MapPath
            // resolves it to a physical path.
            var filePath = _fileProvider.MapPath(PluginLog.Folder + @"\Resources\" + file);
            // Returning an empty string here lets ExecuteScript skip the file instead of throwing
            // on a missing file.
            if (!_fileProvider.FileExists(filePath))
                return "";

            return await _fileProvider.ReadAllTextAsync(filePath, Encoding.Default);
        }
        #endregion


        #region Execute script
        /// <summary>
        /// Execute script
        /// </summary>
        /// <param name="script">Script</param>
        private async Task ExecuteScript(string script)
        {
            if (!string.IsNullOrWhiteSpace(script))
                {
                // Any other provider type makes this a no-op, so scripts run only against SQL
                // Server.
                if (_nopDataProvider is MsSqlNopDataProvider)
                {
                        // The script runs through a newly created provider instance rather than
                        // the injected _nopDataProvider.
                        var provider = new MsSqlStoredProcedureNopDataProvider();
                        await provider.ExecuteSqlScriptAsync(script);
                }
                }
        }
        #endregion


        #region Execute sql file
        /// <summary>
        /// Execute sql file
        /// </summary>
        /// <param name="file">File name</param>
        private async Task ExecuteSqlFile(string file)
        {
            var script = await ReadSql(file);
            await ExecuteScript(script);
        }
        #endregion


        #region Install data
        /// <summary>
        /// Install data
        /// </summary>
        private async Task InstallData()
        {
            if (_nopDataProvider is MsSqlNopDataProvider)
            {
                await ExecuteSqlFile("data.sql");
            }
        }
        #endregion


        #region Uninstall data
        /// <summary>
        /// Uninstall data
        /// </summary>
        private async Task UninstallData()
        {
            if (_nopDataProvider is MsSqlNopDataProvider)
            {
                await ExecuteSqlFile("data_uninstall.sql");
            }
        }
        #endregion

        #endregion


        #region Methods
        /// <summary>
        /// Install
        /// </summary>
        public async Task InstallAsync()
        {
            // Running uninstall first clears earlier plugin data so data.sql can run again on
            // reinstall.
            await UninstallAsync();

            await InstallData();
        }

        /// <summary>
        /// Uninstall
        /// </summary>
        public async Task UninstallAsync()
        {
            var sql = "";

            #region MSSQL
            // Only SQL Server selects a script here; for other providers sql stays empty and the
            // check below skips execution.
            if (_nopDataProvider is MsSqlNopDataProvider)
            {
                sql = "data_uninstall.sql";
            }
            #endregion

            if (!string.IsNullOrWhiteSpace(sql))
                await ExecuteSqlFile(sql);

            await UninstallData();
        }

        /// <summary>
        /// Update
        /// </summary>
        /// <param name="version">Version</param>
        public async Task UpdateAsync(int version)
        {

            // Locale resources are refreshed on every update, whatever the version.
            await InstallLocaleResources.UpdateAsync();

            // Only versions 108, 214 and 323 run a script; any other value changes nothing beyond
            // the locale resources.
            switch (version)
            {
                case 108:
                    await ExecuteSqlFile("x-1081.sql");
                    break;
                case 214:
                    await ExecuteSqlFile("x-214.sql");
                    break;
                case 323:
                    await ExecuteSqlFile("x-323.sql");
                    // After its own migration script, version 323 also runs data.sql through
                    // InstallData.
                    await InstallData();
                    break;
            }

        }
        #endregion

    }
}
