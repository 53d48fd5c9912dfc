/*
 * Writes timestamped debug messages to a log file in the plugin's folder and lets callers clear,
 * locate or read that file. The constructor fixes the path once, from the plugin system name, and
 * resolves the file provider from the engine container. Logging does nothing unless debug info was
 * enabled at construction. Each write first deletes the file if it has grown past 10 MB, then
 * appends, and file errors are swallowed.
 */
using Nop.Core.Infrastructure;
using Nop.Core;

namespace MelveVo.Plugin.Misc.StickerManager.Logger
{
    public class AllaVex
    {
        #region Fields

        private readonly INopFileProvider _fileProvider;
        private readonly bool _showDebugInfo;
        private string _fileName;
        private string _filePath;

        #endregion

        #region Ctor

        public AllaVex(bool showDebugInfo = false)
        {
            _showDebugInfo = showDebugInfo;
            _fileName = PluginLog.SystemName;
            _fileName.Replace(" ", "_");
            // Falls back to a fixed folder name when the system name is empty, so the path never
            // becomes "~/Plugins//log.txt".
            if (_fileName.Length == 0)
                _fileName = "MelveVo_Debug";
            _fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
            _filePath = _fileProvider.MapPath("~/Plugins/" + _fileName + "/log.txt");
        }

        #endregion

        #region Methods

        public async Task LogMessageAsync(string message)
        {
            try
            {
                if (!_showDebugInfo)
                    return;
                message = $"{DateTime.Now.ToString("dd.MM.yyyy HH:mm")}{Environment.NewLine}{message}";
                try
                {
                    // 10 * 1024 * 1024 = 10,485,760 bytes; a larger log is deleted, so the next
                    // append starts a fresh file. If this check fails, the append still runs.
                    if (_fileProvider.FileExists(_filePath) &&
                        _fileProvider.FileLength(_filePath) > 10 * 1024 * 1024)
                        _fileProvider.DeleteFile(_filePath);
                }
                catch
                {
                }

                // Append mode creates the file if it is missing. FileShare.Read lets other readers
                // open it while this write is in progress.
                using (FileStream fs = new FileStream(_filePath, FileMode.Append, FileAccess.Write, FileShare.Read))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        await sw.WriteLineAsync(message);
                    }
                }
            }
            catch
            {
            }
        }

        public void ClearLogFile()
        {
            try
            {
                if (_fileProvider.FileExists(_filePath))
                    _fileProvider.DeleteFile(_filePath);
            }
            catch
            {
            }
        }

        public string GetFileName()
        {
            return _fileProvider.GetFileName(_filePath);
        }

        public string GetLogFilePath()
        {
            return _filePath;
        }

        public async Task<byte[]?> ReadAllBytesAsync()
        {
            // Returns null both when the file is missing and when the read throws, so callers
            // cannot tell these cases apart.
            if (!_fileProvider.FileExists(_filePath))
                return null;
            try
            {
                return await _fileProvider.ReadAllBytesAsync(_filePath);
            }
            catch
            {
                return null;
            }
        }

        #endregion
    }
}
