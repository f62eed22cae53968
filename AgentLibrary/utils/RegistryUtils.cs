/*
 * Stores the installation path and the auth token under the key that AppData.RegistryPath names,
 * opened in HKEY_LOCAL_MACHINE. GetInstallationPathinRegistry replaces
 * InstallationData.InstallationPath only with a non-empty stored string. It has to run before
 * anything resolves AppData.InstallationFolder, such as the log and conf paths, for those to point
 * at the installed copy. SaveInstallationPathInRegistry lets registry errors propagate. The other
 * methods catch them and report through their return values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AgentLibrary.ApplicationData;
using Microsoft.Win32;

namespace AgentLibrary.utils
{
    /// <summary>The agent's values under AppData.RegistryPath.</summary>
    public static class RegistryUtils
    {
        private const string InstallationPathValue = "InstallationPath";
        private const string AuthtokenValue = "Authtoken";

        private static string SubKey
        {
            // The text after the first backslash drops the hive name:
            // HKEY_LOCAL_MACHINE\SOFTWARE\X becomes SOFTWARE\X. A path without a backslash gives
            // IndexOf -1, plus 1 is 0, and the whole string is used.
            get { return AppData.RegistryPath.Substring(AppData.RegistryPath.IndexOf('\\') + 1); }
        }

        public static void SaveInstallationPathInRegistry()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SubKey))
            {
                // SetValue throws ArgumentNullException for a null value, so InstallationPath must
                // be set before this call.
                key.SetValue(InstallationPathValue, InstallationData.InstallationPath);
            }
            LogUtil.Log(LogUtil.LOGLEVELDEBUG, "Installation path saved in the registry.");
        }

        /// <summary>Sets InstallationData.InstallationPath when the registry holds one.</summary>
        public static void GetInstallationPathinRegistry()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SubKey))
                {
                    string path = key?.GetValue(InstallationPathValue) as string;
                    // A missing key, a missing value or a non-string value all leave path null,
                    // and an empty string is ignored too.
                    if (!string.IsNullOrEmpty(path)) InstallationData.InstallationPath = path;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(LogUtil.LOGLEVELINFO, "Could not read the installation path from the registry: " + ex.Message);
            }
        }

        /// <summary>
        /// On both outcomes the same builder is returned with one line appended. The bool is true
        /// only when the token was written.
        /// </summary>
        public static KeyValuePair<bool, StringBuilder> AddAgentValuesInRegistry(StringBuilder stringBuilder, string authtoken)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SubKey))
                {
                    key.SetValue(AuthtokenValue, authtoken);
                }
                LogUtil.Log(LogUtil.LOGLEVELINFO, "Agent values saved in the registry.");
                stringBuilder.Append("Agent values saved in the registry.\n");
                return new KeyValuePair<bool, StringBuilder>(true, stringBuilder);
            }
            catch (Exception ex)
            {
                LogUtil.Log(LogUtil.LOGLEVELINFO, "Saving the agent values in the registry failed: " + ex.Message);
                stringBuilder.Append("Saving the agent values in the registry failed.\n");
                return new KeyValuePair<bool, StringBuilder>(false, stringBuilder);
            }
        }

        /// <summary>False when the agent's key cannot be read; true with the token, or null when none is stored.</summary>
        public static KeyValuePair<bool, string> GetAuthtokenFromRegistry()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SubKey))
                {
                    // A missing key reports false, just like a read failure. A key without an
                    // Authtoken value gives true with null.
                    if (key == null) return new KeyValuePair<bool, string>(false, null);
                    return new KeyValuePair<bool, string>(true, key.GetValue(AuthtokenValue) as string);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(LogUtil.LOGLEVELINFO, "Could not read the authtoken from the registry: " + ex.Message);
                return new KeyValuePair<bool, string>(false, null);
            }
        }
    }
}
