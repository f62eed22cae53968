using System.IO;

namespace AgentLibrary.ApplicationData
{
    public static class AppData
    {
        /// <summary>agent.conf in the conf folder beside the installation folder.</summary>
        public static string AgentConfFilePath
        {
            get { return Path.Combine(InstallationData.InstallationPath, "..", "conf", "agent.conf"); }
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
