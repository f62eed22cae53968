namespace AgentLibrary.ApplicationData
{
    /// <summary>The agent's settings, as agent.conf holds them.</summary>
    public static class AgentDetails
    {
        public static string AgentType = "Windows";
        public static string ServerName = "localhost";
        public static string ServerPort = "8443";
        /// <summary>Seconds between two job fetches.</summary>
        public static string ScheduleInterval = "60";
        public static string UserAddScheduleInterval = "60";
        public static string UserName = "";
        /// <summary>Windows or WindowsDomain.</summary>
        public static string OSType = "Windows";
        public static string OrgAgentKey = "";
        public static string Version = "1.0.0";
        public static bool FetchDisabledAccount = false;
        /// <summary>A regular expression that account names must match; empty keeps them all.</summary>
        public static string AccountFilter = "";
        /// <summary>yes, or no when the server's certificate need not be trusted.</summary>
        public static string TrustedCertificate = "yes";
        public static string ListenerTimeout = "60";
        /// <summary>1 logs information, 2 debug messages too.</summary>
        public static int AgentLogLevel = 1;
    }
}
