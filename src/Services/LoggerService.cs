/*
 * Configures NLog in the constructor and exposes the resulting logger and its log folder. The
 * folder sits under the machine-wide application data directory and is created when missing. It
 * receives one file per day, named by NLog's short-date layout. Info and higher also go to the
 * console, while the file additionally keeps Debug messages.
 */
using ElraVio.Vcp.Properties;
using NLog;
using NLog.Config;
using NLog.Targets;
using System;
using System.IO;

namespace ElraVio.Vcp.Services
{
    public class LoggerService : ILoggerService
    {
        private Logger logger;
        private string _dirLogs;
        public LoggerService() {

            string commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            _dirLogs = Path.Combine(commonAppData, "pelvatra", Resources.AppName, "logs");

            if (!Directory.Exists(_dirLogs))
            {
                Directory.CreateDirectory(_dirLogs);
            }
            var logfile = Path.Combine(_dirLogs, "${shortdate}.log");
            LoggingConfiguration config = new LoggingConfiguration();
            FileTarget fileTarget = new FileTarget("logfile")
            {
                FileName = logfile,
                Layout = "${time} |${level}| ${callsite} | ${message} ${exception:format=tostring}"
            };

            ConsoleTarget consoleTarget = new ConsoleTarget("logconsole");

            config.AddRule(LogLevel.Info, LogLevel.Fatal, consoleTarget, "*");
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, fileTarget, "*");

            // Assigning LogManager.Configuration replaces the process-wide configuration, so
            // constructing another instance resets logging for every logger.
            LogManager.Configuration = config;
            logger = LogManager.GetCurrentClassLogger();
        }

        public Logger Logger => logger;
        public string DirLogs => _dirLogs;
    }
}
