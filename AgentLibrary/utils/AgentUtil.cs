/*
 * Moves the agent's settings between agent.conf and the static fields of AgentDetails.
 * LoadAgentConf splits the file at '\n' and strips a trailing '\r', so CRLF files read the same.
 * It cuts each line at its first '=' and matches the trimmed key exactly and case-sensitively. It
 * skips lines without '=' and unknown keys, and fields whose key is absent keep their current
 * value. SaveAgentDetailsinConfFile writes the same keys, so values without line breaks load back
 * unchanged. Both methods resolve the file through AppData.AgentConfFilePath, which follows
 * InstallationData.InstallationPath, so that path has to be set before they address the installed
 * copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AgentLibrary.ApplicationData;

namespace AgentLibrary.utils
{
    /// <summary>Reads and writes agent.conf: key=value lines, as App.xaml.cs writes them.</summary>
    public static class AgentUtil
    {
        public static void LoadAgentConf()
        {
            // A missing file throws FileNotFoundException here, and nothing in this method catches
            // it.
            foreach (string line in File.ReadAllText(AppData.AgentConfFilePath).Split('\n'))
            {
                int separator = line.IndexOf('=');
                if (separator < 0) continue;
                // Everything after the first '=' is the value, so accountFilter=^a=b yields ^a=b.
                // The value keeps its spaces and loses only a trailing '\r'.
                string value = line.Substring(separator + 1).TrimEnd('\r');
                switch (line.Substring(0, separator).Trim())
                {
                    case "agentType": AgentDetails.AgentType = value; break;
                    case "ServerName": AgentDetails.ServerName = value; break;
                    case "ServerPort": AgentDetails.ServerPort = value; break;
                    case "ScheduleInterval": AgentDetails.ScheduleInterval = value; break;
                    case "userAddScheduleInterval": AgentDetails.UserAddScheduleInterval = value; break;
                    case "UserName": AgentDetails.UserName = value; break;
                    case "OSType": AgentDetails.OSType = value; break;
                    case "OrgAgentKey": AgentDetails.OrgAgentKey = value; break;
                    case "Version": AgentDetails.Version = value; break;
                    // Save writes True or False, which matches here without regard to case. Any
                    // other text reads as false.
                    case "fetchDisabledAccount": AgentDetails.FetchDisabledAccount = "true".Equals(value.Trim(), StringComparison.OrdinalIgnoreCase); break;
                    case "accountFilter": AgentDetails.AccountFilter = value; break;
                    case "TrustedCertificate": AgentDetails.TrustedCertificate = value; break;
                    case "ListenerTimeout": AgentDetails.ListenerTimeout = value; break;
                    case "AgentLogLevel":
                        int level;
                        // A level that does not parse leaves the current level in place.
                        if (int.TryParse(value, out level)) AgentDetails.AgentLogLevel = level;
                        break;
                }
            }
            // This line appears only if the level just loaded is 2 or more.
            LogUtil.Log(LogUtil.LOGLEVELDEBUG, "agent.conf loaded from " + AppData.AgentConfFilePath + ".");
        }

        public static void SaveAgentDetailsinConfFile()
        {
            var lines = new List<string>
            {
                "agentType=" + AgentDetails.AgentType,
                "ServerName=" + AgentDetails.ServerName,
                "ServerPort=" + AgentDetails.ServerPort,
                "ScheduleInterval=" + AgentDetails.ScheduleInterval,
                "userAddScheduleInterval=" + AgentDetails.UserAddScheduleInterval,
                "UserName=" + AgentDetails.UserName,
                "OSType=" + AgentDetails.OSType,
                "OrgAgentKey=" + AgentDetails.OrgAgentKey,
                "Version=" + AgentDetails.Version,
                "fetchDisabledAccount=" + AgentDetails.FetchDisabledAccount,
                "accountFilter=" + AgentDetails.AccountFilter,
                "TrustedCertificate=" + AgentDetails.TrustedCertificate,
                "ListenerTimeout=" + AgentDetails.ListenerTimeout,
                "AgentLogLevel=" + AgentDetails.AgentLogLevel,
            };
            // CreateDirectory makes the conf folder and resolves the ".." in the path.
            Directory.CreateDirectory(Path.GetDirectoryName(AppData.AgentConfFilePath));
            // The file is overwritten, and its last line has no newline after it.
            File.WriteAllText(AppData.AgentConfFilePath, string.Join("\n", lines));
            LogUtil.Log(LogUtil.LOGLEVELINFO, "agent.conf saved at " + AppData.AgentConfFilePath + ".");
        }
    }
}
