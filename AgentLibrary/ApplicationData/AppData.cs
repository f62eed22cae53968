using System;
using System.IO;

namespace AgentLibrary.ApplicationData
{
    public static class AppData
    {
        /// <summary>
        /// agent.conf in the conf folder beside the installation folder (the program's folder
        /// before that is known).
        /// </summary>
        public static string AgentConfFilePath
        {
            get { return Path.Combine(InstallationFolder, "..", "conf", "agent.conf"); }
        }

        internal static string InstallationFolder
        {
            get { return InstallationData.InstallationPath ?? AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>The agent's key under HKEY_LOCAL_MACHINE, named as RegistryPermission takes it.</summary>
        public const string RegistryPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\PMPAgent";
    }

    public static class ServiceData
    {
        public const string ServiceName = "PMPAgentService";
        public const string DisplayName = "PMP Agent Service";
        public const string ExeName = "PMPAgentService.exe";
    }

    public static class ServerData
    {
        public static string BaseUri
        {
            get { return "https://" + AgentDetails.ServerName + ":" + AgentDetails.ServerPort; }
        }
    }
}
