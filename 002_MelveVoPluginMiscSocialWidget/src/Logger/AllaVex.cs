/*
 * Writes timestamped debug messages to a per-plugin .log file under the plugin's folder, but only
 * when the instance was built with debugging on. The constructor fixes the file path once through
 * the engine's file provider, and LogMessage, ClearLogFile and GetLogFilePath all use that same
 * path. Every file operation swallows its own exceptions, so logging problems never reach the
 * caller.
 */
using System;
using System.IO;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.SocialWidget.Logger
{
    /// <summary>
    /// Represents plugin debug logger
    /// </summary>
    public class AllaVex
    {
        /// <summary>
        /// Set once in the constructor; when false, LogMessage returns before touching the file.
        /// </summary>
        private readonly bool _showDebugInfo;
        private string _fileName;
        private string _logFilePath;
        /// <summary>
        /// Ctor
        /// </summary>
        public AllaVex(bool showDebugInfo = false)
        {
            _showDebugInfo = showDebugInfo;

            _fileName = PluginLog.SystemName;
            _fileName.Replace(" ", "");
            if (_fileName.Length == 0)
                _fileName = "NewPlugin";
            
            var _fileProvider = EngineContext.Current.Resolve<Nop.Core.Infrastructure.INopFileProvider>();
            // Maps the app-relative path to a physical path once, so appending, clearing and
            // reporting the path all refer to the same file.
            _logFilePath = _fileProvider.MapPath("~/Plugins/" + PluginLog.PluginFolder + "/" + _fileName + ".log");
        }
        /// <summary>
        /// Log a message to the debug log
        /// </summary>
        /// <param name="message">Message to log</param>
        public  void LogMessage(string message)
        {
            try
            {
                if (_showDebugInfo == false)
                    return;

                // Puts the local-time stamp on its own line with the message on the next, so each
                // entry spans at least two lines.
                message = string.Format("{0}{1} {2}", DateTime.Now.ToString("d MMM HH:mm:ss"), Environment.NewLine, message);
                // Try to delete the file if it is bigger than 10MB
                try
                {
                    if (File.Exists(_logFilePath))
                    {
                        FileInfo fileInfo = new FileInfo(_logFilePath);
                        // The size check runs before the append, so the file can pass the limit by
                        // up to one entry; after a delete, this same call starts a fresh file.
                        if (fileInfo.Length > 10485760)
                            fileInfo.Delete();
                    }
                }
                catch
                {
                    // ignored
                }

                // Append creates the file when it is missing; FileShare.Read lets other readers
                // open the log while it is being written.
                using (FileStream logfile = new FileStream(_logFilePath, FileMode.Append, FileAccess.Write, FileShare.Read))
                {
                    using (StreamWriter streamWriter = new StreamWriter(logfile))
                    {
                        streamWriter.WriteLine(message);
                    }
                }
            }
            catch
            {
                // ignored
            }
            
        }
        //clear the log file
        public void ClearLogFile()
        {

            try
            {
                if (File.Exists(_logFilePath))
                    File.Delete(_logFilePath);
            }
            catch
            {
                // ignored
            }
        }
        //get log file path
        public string GetLogFilePath(){
            return _logFilePath;
                    
        }
    }
}
