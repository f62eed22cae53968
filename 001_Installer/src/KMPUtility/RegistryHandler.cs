/*
 * Reads the name of the active certificate authority and writes string and DWORD values under the
 * agent's HKLM key and its meagent subkey. Every write goes through SetValue, which opens or
 * creates the key path, sets one value and closes the key again. No method here catches registry
 * errors, such as a lack of rights to write under HKLM.
 */
using Microsoft.Win32;

namespace KMPUtility
{
    /// <summary>
    /// Reads and writes the agent's values under HKEY_LOCAL_MACHINE.
    /// </summary>
    public static class RegistryHandler
    {
        public const string AgentKeyPath = @"SOFTWARE\KMPAGENT";
        public const string MEAgentKeyPath = @"SOFTWARE\KMPAGENT\meagent";
        private const string CAConfigurationPath = @"SYSTEM\CurrentControlSet\Services\CertSvc\Configuration";

        /// <summary>
        /// The name of the certificate authority active on this machine, or "" when it runs none.
        /// </summary>
        public static string getCAServerName()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(CAConfigurationPath))
            {
                // The key is null on machines without certificate services, and a missing or
                // non-string Active value also falls back to "".
                return key?.GetValue("Active") as string ?? "";
            }
        }

        public static void AddValueToRegistry(string name, string value)
        {
            SetValue(AgentKeyPath, name, value, RegistryValueKind.String);
        }

        public static void AddValueToMEAgentRegistry(string name, string value)
        {
            SetValue(MEAgentKeyPath, name, value, RegistryValueKind.String);
        }

        public static void SetMEAgentLogLevelInRegistry(int level)
        {
            // The same level goes into both values, each stored as a DWORD.
            SetValue(MEAgentKeyPath, "AccessLogLevel", level, RegistryValueKind.DWord);
            SetValue(MEAgentKeyPath, "TraceLogLevel", level, RegistryValueKind.DWord);
        }

        private static void SetValue(string path, string name, object value, RegistryValueKind kind)
        {
            // CreateSubKey opens the key writable when it exists and creates every missing key
            // along the path otherwise.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
            {
                key.SetValue(name, value, kind);
            }
        }
    }
}
