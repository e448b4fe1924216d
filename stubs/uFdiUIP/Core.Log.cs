// Stand-in for the maker's logging (namespace uFdiUIP.Core.Log): a Logger that appends lines to a file; logConfig.xml
// beside the plug-in gives the lowest level written (<LogConfig level="Debug|Info|Warning|Error|Fatal" />).
namespace uFdiUIP.Core.Log
{
    using System;
    using System.IO;
    using System.Xml;

    /// <summary>Where a log line goes. The spellings the plug-ins use name the same few targets.</summary>
    public enum LogType
    {
        File,
        FILE = File,
        FileOnly = File,
        General = File,
        GeneralErrorWarning = File,
        UserLogType = File,
        Debug,
        DEBUG = Debug,
        Exception,
        FileAndServer,
        FILE_AND_SERVER = FileAndServer,
        Azure = FileAndServer,
        FILE_AND_VIEWER
    }

    public enum LogLevel
    {
        Debug,
        Info,
        Warning,
        Error,
        Fatal
    }

    public interface ILogger
    {
        void Debug(string message, LogType logType = LogType.File);
        void Info(string message, LogType logType = LogType.File);
        void Warning(string message, LogType logType = LogType.File);
        void Error(string message, LogType logType = LogType.File);
        void Fatal(string message, LogType logType = LogType.File);
        void Exception(string message, Exception exception, LogType logType = LogType.File);
    }

    /// <summary>Writes "time level message" lines to &lt;logDirectory&gt;/&lt;name&gt;.log.</summary>
    public class Logger : ILogger
    {
        // One lock for all loggers: several loggers of a plug-in (and its device model) append to the same file.
        private static readonly object _Lock = new object();

        public Logger(string name, string logDirectory, string configPath)
        {
            FilePath = Path.Combine(logDirectory ?? string.Empty, name + ".log");
            Level = LogLevel.Info;
            if (File.Exists(configPath))
            {
                var config = new XmlDocument();
                config.Load(configPath);
                string level = config.DocumentElement?.GetAttribute("level");
                LogLevel parsed;
                if (Enum.TryParse(level, true, out parsed))
                    Level = parsed;
            }
        }

        public string FilePath { get; }

        public LogLevel Level { get; set; }

        public void Debug(string message, LogType logType = LogType.File) { Write(LogLevel.Debug, message); }
        public void Info(string message, LogType logType = LogType.File) { Write(LogLevel.Info, message); }
        public void Warning(string message, LogType logType = LogType.File) { Write(LogLevel.Warning, message); }
        public void Error(string message, LogType logType = LogType.File) { Write(LogLevel.Error, message); }
        public void Fatal(string message, LogType logType = LogType.File) { Write(LogLevel.Fatal, message); }

        public void Exception(string message, Exception exception, LogType logType = LogType.File)
        {
            Write(LogLevel.Error, message + ": " + exception);
        }

        private void Write(LogLevel level, string message)
        {
            if (level < Level)
                return;
            lock (_Lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
                File.AppendAllText(FilePath, string.Format("{0:O} {1} {2}{3}", DateTime.Now, level, message, Environment.NewLine));
            }
        }
    }
}
