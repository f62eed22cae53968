/*
 * Installs, reinstalls or removes the agent as a Windows service and returns the outcome as text
 * for the caller to show. Install and Reinstall follow one path. They ask the server for an auth
 * token, reject known failure markers in its reply, and write the installation path and agent
 * values to the registry. They then create or start the service, whose command line runs the
 * executable from the installation directory. Each step appends progress or error text to one
 * StringBuilder, which is returned, and Uninstall stops a running service before deleting it.
 */
using AgentLibrary.ApplicationData;
using AgentLibrary.utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ServiceState = Installer.ServiceState;
using Win32ServiceInstaller = Installer.ServiceInstaller;

namespace AgentInstaller.Utils.Installer
{
    internal class AgentServiceInstaller
    {
        /// <summary>
        /// The executable and existing-service checks run before any server call, so either failure
        /// returns early with nothing written to the registry. A null or empty token skips every
        /// later step, and the result is only the "Installing the Agent..." line.
        /// </summary>
        public static string Install()
        {
            StringBuilder stringBuilder = new StringBuilder();
            if (!File.Exists(ServiceData.ExeName))
            {
                LogUtil.Log(LogUtil.LOGLEVELINFO, string.Format("{0} file is missing in the installation directory.", ServiceData.ExeName, InstallationData.InstallationPath));
                return string.Format("{0} file is missing in the installation directory.", ServiceData.ExeName, InstallationData.InstallationPath);
            }
            if (Win32ServiceInstaller.ServiceIsInstalled(ServiceData.ServiceName))
            {
                LogUtil.Log(LogUtil.LOGLEVELINFO, "The agent is already installed. Kindly uninstall and try again.");
                return "Agent is already installed kindly uninstall and try again.";
            }
            LogUtil.Log(LogUtil.LOGLEVELINFO, "Installation Started.");
            stringBuilder.Append("Installing the Agent...\n");
            string authtoken = ServerUtils.getAuthtoken(InstallationData.InstallationRequestParameter);
            if (!string.IsNullOrEmpty(authtoken))
            {
                // The reply is tested with Contains, so a marker anywhere in it stops the install
                // before the registry is touched, and the first match in this order picks the
                // message.
                if (authtoken.Contains("ALREADY_AVAILABLE"))
                {
                    stringBuilder.Append("Agent already available in the server with a different user name. \n Use AgentInstaller.exe update <Agent_key>.");
                    return stringBuilder.ToString();
                }
                if (authtoken.Contains("invalid user or installkey"))
                {
                    stringBuilder.Append("Invalid user or Invalid installation key");
                    return stringBuilder.ToString();
                }
                if (authtoken.Contains("Invalid_Org_AgentKey"))
                {
                    stringBuilder.Append("Invalid Organization Agent Key\n");
                    return stringBuilder.ToString();
                }
                if (authtoken.Contains("AUTHENTICATION_FAILED"))
                {
                    stringBuilder.Append("Agent authentication failed");
                    return stringBuilder.ToString();
                }
                RegistryUtils.SaveInstallationPathInRegistry();
                // The returned pair holds a success flag and the builder to keep appending to, and
                // the service is created only when the flag is true.
                KeyValuePair<bool, StringBuilder> keyValuePair = RegistryUtils.AddAgentValuesInRegistry(stringBuilder, authtoken);
                stringBuilder = keyValuePair.Value;
                if (keyValuePair.Key)
                {
                    string path = InstallationData.InstallationPath;
                    string exeName = ServiceData.ExeName;
                    // For installation path P and executable E this yields "P\E"  "P", which is
                    // the quoted executable followed by the quoted installation directory as its
                    // argument, so spaces in P stay intact.
                    string binPath = string.Format("\"{0}\\{1}\"  \"{0}\"", path, exeName);
                    try
                    {
                        Win32ServiceInstaller.InstallAndStart(ServiceData.ServiceName, ServiceData.DisplayName, binPath, stringBuilder);
                    }
                    catch (Exception ex)
                    {
                        // An exception from creating or starting the service becomes part of the
                        // returned text instead of reaching the caller.
                        stringBuilder.Append(ex.Message);
                    }
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Unlike Install, an existing service is reused: it is stopped, its registry values are
        /// rewritten and it is started again, and the executable is checked only when no service
        /// exists yet. Only the authentication and organization-key markers are rejected here. The
        /// outer catch turns any other exception into a logged failure line.
        /// </summary>
        public static string Reinstall()
        {
            StringBuilder stringBuilder = new StringBuilder();
            try
            {
                LogUtil.Log(LogUtil.LOGLEVELINFO, "Reinstallation Started.");
                stringBuilder.Append("Reinstalling the Agent...\n");
                string authtoken = ServerUtils.getAuthtoken(InstallationData.InstallationRequestParameter);
                if (!string.IsNullOrEmpty(authtoken))
                {
                    if (authtoken.Contains("AUTHENTICATION_FAILED"))
                    {
                        stringBuilder.Append("Agent authentication failed\n");
                        return stringBuilder.ToString();
                    }
                    if (authtoken.Contains("Invalid_Org_AgentKey"))
                    {
                        stringBuilder.Append("Invalid Organization Agent Key\n.");
                        return stringBuilder.ToString();
                    }
                    // The service is stopped once the server has accepted the agent, so it is not
                    // running while its registry values are replaced.
                    if (Win32ServiceInstaller.ServiceIsInstalled(ServiceData.ServiceName))
                    {
                        Win32ServiceInstaller.StopService(ServiceData.ServiceName);
                    }
                    RegistryUtils.SaveInstallationPathInRegistry();
                    KeyValuePair<bool, StringBuilder> keyValuePair = RegistryUtils.AddAgentValuesInRegistry(stringBuilder, authtoken);
                    stringBuilder = keyValuePair.Value;
                    if (keyValuePair.Key)
                    {
                        string path = InstallationData.InstallationPath;
                        string exeName = ServiceData.ExeName;
                        string binPath = string.Format("\"{0}\\{1}\"  \"{0}\"", path, exeName);
                        try
                        {
                            // The service is checked again here, so an installed service only
                            // needs a start and binPath is used only when the service must be
                            // created.
                            if (Win32ServiceInstaller.ServiceIsInstalled(ServiceData.ServiceName))
                            {
                                stringBuilder.Append("Trying to start the service\n");
                                Win32ServiceInstaller.StartService(ServiceData.ServiceName);
                            }
                            else
                            {
                                if (!File.Exists(ServiceData.ExeName))
                                {
                                    LogUtil.Log(LogUtil.LOGLEVELINFO, string.Format("{0} file is missing in the installation directory [{1}].", ServiceData.ExeName, InstallationData.InstallationPath));
                                    // This early return drops all text collected in the builder
                                    // and returns only the missing-file message.
                                    return string.Format("{0} file is missing in the installation directory.", ServiceData.ExeName, InstallationData.InstallationPath);
                                }
                                stringBuilder.Append("Trying to install and start the service\n");
                                Win32ServiceInstaller.InstallAndStart(ServiceData.ServiceName, ServiceData.DisplayName, binPath, stringBuilder);
                            }
                            // Reached only when the start or install call returned without
                            // throwing, because an exception jumps to the catch below.
                            stringBuilder.Append("Agent service started");
                        }
                        catch (Exception ex)
                        {
                            stringBuilder.Append(ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(LogUtil.LOGLEVELINFO, string.Format("Exception occured during the reinstall : {0}.", ex.Message));
                LogUtil.Log(LogUtil.LOGLEVELDEBUG, string.Format("StackTrace : {0}.", ex.StackTrace));
                stringBuilder.Append("Reinstallation of the agent failed");
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// The service is stopped first only when its state is Running, otherwise it is removed as
        /// it is. When no service with that name exists, nothing changes and a failure message is
        /// returned.
        /// </summary>
        public static string Uninstall()
        {
            if (Win32ServiceInstaller.ServiceIsInstalled(ServiceData.ServiceName))
            {
                if (Win32ServiceInstaller.GetServiceStatus(ServiceData.ServiceName) == ServiceState.Running)
                {
                    Win32ServiceInstaller.StopService(ServiceData.ServiceName);
                }
                Win32ServiceInstaller.Uninstall(ServiceData.ServiceName);
                LogUtil.Log(LogUtil.LOGLEVELINFO, "Agent service uninstalled successfully.");
                return "Agent service uninstalled successfully";
            }
            LogUtil.Log(LogUtil.LOGLEVELINFO, "Uninstall failed. Agent not installed.");
            return "Agent service uninstall failed. Agent not installed";
        }
    }
}
