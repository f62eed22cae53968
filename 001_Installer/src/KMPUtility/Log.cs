/*
 * Appends one line per message to install.log beside the executable, in the form "yyyy-MM-dd
 * HH:mm:ss [LEVEL] message". LogMessage writes DEBUG unless forceinfo is set, and InfoLogMessage
 * always writes INFO. The level is only a label, and nothing is filtered out. Both go through
 * Write, whose lock keeps threads of this process from interleaving lines.
 */
using System;
using System.IO;

namespace KMPUtility
{
    /// <summary>
    /// Appends timestamped lines to install.log in the program's folder.
    /// </summary>
    public static class Log
    {
        private static readonly object fileLock = new object();

        public static string LogFilePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "install.log"); }
        }

        public static void LogMessage(string message, bool forceinfo = false)
        {
            Write(forceinfo ? "INFO" : "DEBUG", message);
        }

        public static void InfoLogMessage(string message)
        {
            Write("INFO", message);
        }

        private static void Write(string level, string message)
        {
            lock (fileLock)
            {
                File.AppendAllText(LogFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + level + "] " + message + Environment.NewLine);
            }
        }
    }
}
