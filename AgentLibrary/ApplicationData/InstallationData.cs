/*
 * Holds the installation's state in static fields shared across the process and builds the
 * registration query from these fields and AgentDetails. The query is rebuilt on every read, so
 * InstallationKey, InstallationType and the AgentDetails values must be set before it is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AgentLibrary.ApplicationData
{
    /// <summary>The values of Install, ReInstall and Uninstall that InstallationData.InstallationType holds.</summary>
    public static class InstallationType
    {
        /// <summary>
        /// InstallationType starts at 0, so it counts as Install until it is set.
        /// </summary>
        public const int Install = 0;
        public const int ReInstall = 1;
        public const int Uninstall = 2;
    }

    public static class InstallationData
    {
        /// <summary>
        /// This stays null until set, and while it is null AppData.InstallationFolder falls back to
        /// the program's folder.
        /// </summary>
        public static string InstallationPath;
        public static string InstallationChangedPath;
        public static string InstallationKey;
        public static bool IsCmd;
        public static int InstallationType;

        /// <summary>
        /// The query string of a registration: ReinstallAgent for a reinstall, InstallAgent
        /// otherwise, with the key and the agent's details.
        /// </summary>
        public static string InstallationRequestParameter
        {
            get
            {
                var parameters = new Dictionary<string, string>
                {
                    { "RequestType", InstallationType == ApplicationData.InstallationType.ReInstall ? "ReinstallAgent" : "InstallAgent" },
                    { "agentname", Environment.MachineName },
                    { "installKey", InstallationKey },
                    { "agentType", AgentDetails.AgentType },
                    { "os", AgentDetails.OSType },
                    { "version", AgentDetails.Version },
                    { "username", AgentDetails.UserName },
                    { "orgKey", AgentDetails.OrgAgentKey },
                    { "scheduleInt", AgentDetails.ScheduleInterval },
                };
                // Only the values are escaped, and a null value becomes empty. An unset
                // InstallationKey therefore gives installKey= and a key with a space gives %20.
                // Any type other than ReInstall, Uninstall included, sends InstallAgent.
                return string.Join("&", parameters.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value ?? "")));
            }
        }
    }
}
