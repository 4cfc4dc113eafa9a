/*
 * Appends text lines to a log file in a folder under the user's application data folder, and
 * creates that folder when a logger is constructed. Each new logger replaces the static
 * lastLogger. The static Log and LogEx do nothing until a logger exists, and after that they write
 * to the newest logger's file.
 */
using System;
using System.IO;
using System.Text;

namespace SignsCommon
{
    /// <summary>
    /// Appends lines to the log file (user application data folder, then logFolderName, then
    /// logFileName). The static Log and LogEx write to the log of the last logger constructed.
    /// </summary>
    public class AppLogger
    {
        private static AppLogger lastLogger;
        /// <summary>
        /// One lock shared by every instance, so appends from any logger in the process never
        /// interleave.
        /// </summary>
        private static readonly object fileLock = new object();

        private readonly string logFilePath;

        public AppLogger(string logFileName, string logFolderName)
        {
            // Trimming the slashes keeps a name such as "\Signs\" from being rooted. Path.Combine
            // would otherwise drop the application data folder and return just "\Signs".
            SignsAppLogFileSpec = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), logFolderName.Trim('\\', '/'));
            Directory.CreateDirectory(SignsAppLogFileSpec);
            logFilePath = Path.Combine(SignsAppLogFileSpec, logFileName.Trim('\\', '/'));
            lastLogger = this;
        }

        /// <summary>
        /// The folder of the log file.
        /// </summary>
        public string SignsAppLogFileSpec { get; private set; }

        public void WriteLine(string message)
        {
            lock (fileLock)
            {
                File.AppendAllText(logFilePath, message + Environment.NewLine);
            }
        }

        public StringBuilder BuildExceptionMessage(Exception ex)
        {
            StringBuilder message = new StringBuilder();
            // Writes the outermost exception first, then each inner one in turn, and stops when
            // InnerException is null.
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                message.AppendLine(e.GetType().FullName + ": " + e.Message);
                message.AppendLine(e.StackTrace);
            }
            return message;
        }

        public static void Log(string message)
        {
            if (lastLogger == null)
            {
                return;
            }
            lastLogger.WriteLine(DateTime.Now.ToShortDateString() + ", " + DateTime.Now.ToShortTimeString() + ": " + message);
        }

        public static void LogEx(Exception ex)
        {
            if (lastLogger == null)
            {
                return;
            }
            // The timestamp that Log adds goes only before the first line of this multi-line
            // message.
            Log(lastLogger.BuildExceptionMessage(ex).ToString());
        }
    }
}
