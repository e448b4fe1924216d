// Stand-in for the maker's DTM framework, common part (uDTM.Common): the logger and the DTM's operation mode.
namespace uDTM.Common
{
    using System;
    using System.IO;

    public interface ILogger
    {
        void Info(string message);

        void Error(string message);

        void Exception(string message, Exception exception);
    }

    /// <summary>Appends each entry as a line to a log file.</summary>
    public class Logger : ILogger
    {
        private static readonly object _Lock = new object();

        public Logger(string filePath)
        {
            this.FilePath = filePath;
        }

        public string FilePath { get; private set; }

        public void Info(string message)
        {
            this.Write("INFO", message);
        }

        public void Error(string message)
        {
            this.Write("ERROR", message);
        }

        public void Exception(string message, Exception exception)
        {
            this.Write("EXCEPTION", message + Environment.NewLine + exception);
        }

        private void Write(string level, string message)
        {
            lock (_Lock)
            {
                File.AppendAllText(this.FilePath, string.Format("{0:O} {1} {2}{3}", DateTime.Now, level, message, Environment.NewLine));
            }
        }
    }

    public enum OperationMode
    {
        Unknown = 0,
        Online = 1,
        Offline = 2
    }
}
