/*
 * Appends timestamped lines tagged INFO or DEBUG to logs/agent.log and drops messages above
 * AgentDetails.AgentLogLevel. The path follows AppData.InstallationFolder, so lines logged before
 * InstallationPath is set go under the program's folder.
 */
using System;
using System.IO;
using AgentLibrary.ApplicationData;

namespace AgentLibrary.utils
{
    public static class LogUtil
    {
        public const int LOGLEVELINFO = 1;
        public const int LOGLEVELDEBUG = 2;
        private static readonly object fileLock = new object();

        /// <summary>logs/agent.log in the installation folder, or in the program's folder before that is known.</summary>
        public static string LogFilePath
        {
            get { return Path.Combine(AppData.InstallationFolder, "logs", "agent.log"); }
        }

        /// <summary>Writes the message when its level is within AgentDetails.AgentLogLevel.</summary>
        public static void Log(int level, string message)
        {
            // With level 1 only INFO (1) messages pass, and with 2 DEBUG messages pass too. A
            // level of 0 or less silences everything.
            if (level > AgentDetails.AgentLogLevel) return;
            try
            {
                lock (fileLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                    // Only level 2 is tagged DEBUG, and any other level that passes is tagged
                    // INFO.
                    File.AppendAllText(LogFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + (level == LOGLEVELDEBUG ? " [DEBUG] " : " [INFO] ") + message + Environment.NewLine);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
