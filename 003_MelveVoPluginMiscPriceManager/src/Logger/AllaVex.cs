/*
 * Appends timestamped messages to a per-plugin text file at ~/Plugins/<name>/_log.txt, but only
 * when the constructor was given showDebugInfo true. The path is resolved once in the constructor
 * through the engine's INopFileProvider and is then reused by LogMessage, ClearLogFile and
 * GetLogFilePath. File errors inside those methods are caught and discarded, so logging never
 * throws to its callers.
 */
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Infrastructure;
using System;
using System.IO;

namespace MelveVo.Plugin.Misc.PriceManager.Logger
{
    public class AllaVex
    {

        private readonly bool _showDebugInfo;

        private string _pluginName;
        private string _filePath;

        public AllaVex(bool showDebugInfo = false)
        {
            _showDebugInfo = showDebugInfo;

            _pluginName = PluginLog.SystemName;
            _pluginName.Replace("MelveVo.Plugin.", "");
            // An empty system name falls back to a fixed folder name, so the path never becomes
            // ~/Plugins//_log.txt.
            if (_pluginName.Length == 0)
            {
                _pluginName = "ZENDATRAPlugin";
            }


            var _fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
            _filePath = _fileProvider.MapPath("~/Plugins/"+ _pluginName + "/_log.txt");
        }

        public void LogMessage(string message)
        {
            var _fileProvider = EngineContext.Current.Resolve<INopFileProvider>();

            try
            {
                if (!_showDebugInfo) return;

                // Each entry is the stamp "[yyyy-MM-dd HH.mm.ss] ", then a newline, then the
                // message, so every entry spans at least two lines.
                message = string.Format("{0}{1}{2}", DateTime.Now.ToString("[yyyy-MM-dd HH.mm.ss] "), Environment.NewLine, message);

                try
                {
                    if (_fileProvider.FileExists(_filePath))
                    {
                        // 50 * 1024 * 1024 = 52,428,800 bytes. A larger file is deleted and the
                        // append below starts a new one. A failed check or delete is ignored, so
                        // the write still goes ahead.
                        if (_fileProvider.GetFileInfo(_filePath).Length > 50 * 1024 * 1024)
                        {
                            _fileProvider.DeleteFile(_filePath);
                        }
                    }
                }
                catch
                {
                }

                // Append mode creates the file when it is missing, and FileShare.Read lets others
                // read the log while it is open.
                using (FileStream fs = new FileStream(_filePath, FileMode.Append, FileAccess.Write, FileShare.Read ))
                {
                    using (StreamWriter sr = new StreamWriter(fs))
                    {
                        sr.WriteLine(message);
                    }
                }
            }
            catch
            {
            }


        }

        public void ClearLogFile()
        {
            var _fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
            try
            {
                if (_fileProvider.FileExists(_filePath))
                {
                    _fileProvider.DeleteFile(_filePath);
                }

            }
            catch
            {
            }
        }

        public string GetLogFilePath()
        {
            return _filePath;
        }
    }
}
