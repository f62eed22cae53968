/*
 * Gets the installer ready at startup and then runs it either as a wizard or as a single console
 * command. It makes sure an install path and a sibling conf folder exist, writes agent.conf from
 * the current AgentDetails values when the file is absent, loads it, and verifies the agent file
 * signatures. With no arguments it opens MainWindow and leaves the process running. With arguments
 * it runs one command (install, update, start, stop, uninstall or remove) against the service
 * named in ServiceData, then ends the process with exit code 0 or 1. All state moves through the
 * static InstallationData, AgentDetails and AppData.
 */
using System;
using System.Windows;
using System.IO;
using AgentLibrary.utils;
using AgentLibrary.ApplicationData;
using AgentInstaller.Utils;
using AgentInstaller.Handler;
using System.Text.RegularExpressions;
using Serilog;

using Application = System.Windows.Application;
using ApplicationData = AgentLibrary.ApplicationData;
using ServiceState = Installer.ServiceState;
using Win32ServiceInstaller = Installer.ServiceInstaller;

namespace AgentInstaller
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Runs in a fixed order: path, conf folder, conf file, conf load, signature check, then
        /// the mode choice. The console paths end the process with Environment.Exit. Only the GUI
        /// path returns normally.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            #region Verify files Signature

            // Filled by VerifyAllAgentFileSignature through its out parameter and shown only when
            // that check fails.
            string errorMessage;
            // The command line's exit code: 0 once the command has done its work.
            int exitCode = 1;

            // Nothing has set a path yet, so the working directory becomes the base for the conf
            // folder resolved below.
            if (InstallationData.InstallationPath == null)
            {
                InstallationData.InstallationPath = Directory.GetCurrentDirectory();
            }

            // The conf folder sits beside the install folder, not inside it. For example,
            // C:\Agent\bin gives C:\Agent\bin\..\conf, which the file system resolves to
            // C:\Agent\conf.
            var conffolder = Path.Combine(InstallationData.InstallationPath,"..","conf");
            if (!Directory.Exists(conffolder))
            {
                Directory.CreateDirectory(conffolder);
            }

            // An existing agent.conf is never overwritten here. Only a missing one is generated.
            if (!File.Exists(AppData.AgentConfFilePath))
            {
                LogUtil.Log(LogUtil.LOGLEVELINFO, $"The agent.conf file is missing at {AppData.AgentConfFilePath + "."}");
                LogUtil.Log(LogUtil.LOGLEVELINFO, $"Creating Agent.conf at {AppData.AgentConfFilePath}.");
                // Writes one key=value pair per line, in this fixed order, joined by \n, with each
                // value taken from AgentDetails as it stands now. For example, a ServerPort of 443
                // produces the line ServerPort=443.
                string text = string.Format("agentType={0}\nServerName={1}\nServerPort={2}\nScheduleInterval={3}\nuserAddScheduleInterval={4}\nUserName={5}\nOSType={6}\nOrgAgentKey={7}\nVersion={8}\nfetchDisabledAccount={9}\naccountFilter={10}\nTrustedCertificate={11}",
                    AgentDetails.AgentType,
                    AgentDetails.ServerName,
                    AgentDetails.ServerPort,
                    AgentDetails.ScheduleInterval,
                    AgentDetails.UserAddScheduleInterval,
                    AgentDetails.UserName,
                    AgentDetails.OSType,
                    AgentDetails.OrgAgentKey,
                    AgentDetails.Version,
                    AgentDetails.FetchDisabledAccount,
                    AgentDetails.AccountFilter,
                    AgentDetails.TrustedCertificate
                );
                File.WriteAllText(AppData.AgentConfFilePath, text);
                // Starts a process on the new conf file's path and carries on without waiting for
                // it.
                System.Diagnostics.Process.Start(AppData.AgentConfFilePath);
            }

            // Runs after the file may have been generated, so on a first run it reads back the
            // values just written.
            AgentUtil.LoadAgentConf();

            // A failed signature check stops everything. The message goes to a dialog in GUI mode
            // or to the parent console in command mode. The exit code is 1 either way.
            if (!SecurityUtils.VerifyAllAgentFileSignature(out errorMessage))
            {
                // An empty argument list means GUI mode, the same test used to choose the mode
                // below.
                if(e.Args.Length == 0)
                {
                    System.Windows.MessageBox.Show(errorMessage);
                }
                else
                {
                    // Passes -1, the Win32 value for the parent process's console, so the message
                    // reaches the window the command was typed in.
                    ConsoleUtil.AttachConsole(-1);
                    Console.WriteLine(errorMessage);
                    ConsoleUtil.ExitFromCmd();
                    ConsoleUtil.FreeConsole();
                }  
                // Ends the process before any window opens or any command runs.
                Environment.Exit(1);
            }
            #endregion

            #region null command arguments- GUI Installation

            // Returning here skips the Environment.Exit at the end of the method, so the
            // application stays alive while the window is open.
            if (e.Args.Length == 0)
            {

                // No arguments provided, continue with GUI installation
                MainWindow window = new MainWindow();
                window.Show();
                return;
            }
            #endregion

            #region command arguments

            else
            {
                // Command mode always uses the working directory, replacing any path set above.
                // The tool must therefore be run from its install folder.
                InstallationData.InstallationPath = Directory.GetCurrentDirectory();
                InstallationData.IsCmd = true;

                // Args[0] always exists here because the GUI branch took the empty case. More than
                // two arguments are rejected, and install or update must be followed by exactly
                // one key. For example, "install" alone has Length 1, matches the pattern, and is
                // rejected. "start" alone passes, and so does "start x". The pattern is
                // case-sensitive.
                if (e.Args.Length > 2 || (Regex.IsMatch(e.Args[0], @"^\s*(install|update)\s*$") && e.Args.Length != 2))
                {
                    LogUtil.Log(LogUtil.LOGLEVELINFO, $"Invalid arguments for the Agentinstaller.exe Argument Length : {e.Args.Length}.");
                    InstallationData.InstallationPath = Directory.GetCurrentDirectory();
                    ConsoleUtil.AttachConsole(-1);
                    Console.WriteLine("Correct syntax: AgentInstaller.exe install or update <Agent_key>");
                    ConsoleUtil.ExitFromCmd();
                    ConsoleUtil.FreeConsole();
                    Environment.Exit(1); 
                    return;
                }


                // From here on the argument count is either one, or two for any command.
                string command = e.Args[0];
                if (command != null)
                {
                    LogUtil.Log(LogUtil.LOGLEVELINFO, $"The operation requested via cmd is :{command}.");

                    // Trimming keeps the switch consistent with the pattern above, which allowed
                    // surrounding spaces. The match is case-sensitive, so "Install" reaches the
                    // default case.
                    command = command.Trim();
                    string installationKey = null;

                    // The key is read whenever a second argument is present. Only the install and
                    // update cases pass it on.
                    if (e.Args.Length == 2)
                    {
                        installationKey = e.Args[1];
                        installationKey = installationKey.Trim();
                        LogUtil.Log(LogUtil.LOGLEVELDEBUG, "The installation key via cmd was provided.");
                    }

                    switch (command)
                    {
                        
                        case "install":
                            {
                                LogUtil.Log(LogUtil.LOGLEVELINFO, $"Installation Started.");
                                // Install means a fresh install and ReInstall an update, the same
                                // values the wizard sets. Installviacmd reads them together with
                                // InstallationKey.
                                InstallationData.InstallationType = InstallationType.Install;
                                InstallationData.InstallationKey = installationKey;
                                // Read before Installviacmd runs, so install reports 0 only when
                                // the service was absent before and is running afterwards.
                                // Installing over an existing service gives 1 even if that service
                                // is running.
                                bool installed = Win32ServiceInstaller.ServiceIsInstalled(ApplicationData.ServiceData.ServiceName);
                                InstallationHandler.Installviacmd();
                                exitCode = !installed && Win32ServiceInstaller.GetServiceStatus(ApplicationData.ServiceData.ServiceName) == ServiceState.Running ? 0 : 1;
                            }
                            break;
                        case "update":
                            {
                                LogUtil.Log(LogUtil.LOGLEVELINFO, $"Reinstallation Started.");
                                InstallationData.InstallationType = InstallationType.ReInstall;
                                InstallationData.InstallationKey = installationKey;
                                InstallationHandler.Installviacmd();
                                // Update succeeds purely on the service's state afterwards,
                                // whether or not it existed before.
                                exitCode = Win32ServiceInstaller.GetServiceStatus(ApplicationData.ServiceData.ServiceName) == ServiceState.Running ? 0 : 1;
                            }
                            break;
                        case "start":
                            LogUtil.Log(LogUtil.LOGLEVELINFO, $"Service Start initiated.");
                            // Attached before the try, so the success line, the "not installed"
                            // line and the failure line all reach the caller's console.
                            ConsoleUtil.AttachConsole(-1);

                            try
                            {
                                // A missing service gets the "not installed" message only.
                                if (!Win32ServiceInstaller.ServiceIsInstalled(ApplicationData.ServiceData.ServiceName))
                                {
                                    Console.WriteLine("Agent not installed. Kindly Install and try again");
                                }
                                else
                                {
                                    Win32ServiceInstaller.StartService(ApplicationData.ServiceData.ServiceName);
                                    Console.WriteLine("Service Started successfully");
                                    LogUtil.Log(LogUtil.LOGLEVELINFO, $"Service started successfully.");
                                    // Set only after StartService returns without throwing. A
                                    // missing service keeps the exit code at 1.
                                    exitCode = 0;
                                }
                            }
                            catch (Exception ex)
                            {
                                // The console gets a generic line. The exception message goes only
                                // to the log.
                                Console.WriteLine("Service failed to start. Check logs");
                                LogUtil.Log(LogUtil.LOGLEVELINFO, $"Service failed to start due to {ex.Message}.");
                            }
                            // Runs whether the start succeeded, failed or found no service, so the
                            // console is always released before the process exits.
                            ConsoleUtil.ExitFromCmd();
                            ConsoleUtil.FreeConsole();
                            break;
                        case "stop":
                            LogUtil.Log(LogUtil.LOGLEVELINFO, $"Service Stop initiated.");
                            ConsoleUtil.AttachConsole(-1);

                            try
                            {
                                    // Same pattern as start: a missing service prints a message
                                    // and keeps exit code 1.
                                    if (!Win32ServiceInstaller.ServiceIsInstalled(ApplicationData.ServiceData.ServiceName))
                                    {
                                        Console.WriteLine("Agent not installed. Kindly Install and try again");
                                    }
                                    else
                                    {
                                        // Any exception from StopService skips the success lines
                                        // and leaves the exit code at 1.
                                        Win32ServiceInstaller.StopService(ApplicationData.ServiceData.ServiceName);
                                        Console.WriteLine("Service Stopped successfully");
                                        LogUtil.Log(LogUtil.LOGLEVELINFO, $"Service Stopped successfully.");
                                        exitCode = 0;
                                    }
                                
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("Service failed to stop. Check logs");
                                LogUtil.Log(LogUtil.LOGLEVELINFO, $"Service failed to stop due to {ex.Message}.");
                            }
                            ConsoleUtil.ExitFromCmd();
                            ConsoleUtil.FreeConsole();
                            break;
                        // Performs the same steps as remove below. Only the success text differs.
                        case "uninstall":
                            LogUtil.Log(LogUtil.LOGLEVELINFO, $"Uninstall started.");
                            ConsoleUtil.AttachConsole(-1);

                            try
                            {
                                if (!Win32ServiceInstaller.ServiceIsInstalled(ApplicationData.ServiceData.ServiceName))
                                {
                                    Console.WriteLine("Agent not installed. Kindly Install and try again");
                                }
                                else
                                {
                                    // The success message and exit code 0 follow only if Uninstall
                                    // returns without throwing.
                                    Win32ServiceInstaller.Uninstall(ApplicationData.ServiceData.ServiceName);
                                    Console.WriteLine("Service uninstalled successfully");
                                    LogUtil.Log(LogUtil.LOGLEVELINFO, $"Service uninstalled successfully.");
                                    exitCode = 0;
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("Service failed to uninstall. Check logs");
                                LogUtil.Log(LogUtil.LOGLEVELINFO, $"Service failed to uninstall due to {ex.Message}.");
                            }
                            ConsoleUtil.ExitFromCmd();
                            ConsoleUtil.FreeConsole();
                            break;
                        // An alias of uninstall that prints "Agent Service uninstalled
                        // successfully" on success.
                        case "remove":
                            {
                                LogUtil.Log(LogUtil.LOGLEVELINFO, $"Uninstall started.");
                                ConsoleUtil.AttachConsole(-1);

                                try
                                {
                                    if (!Win32ServiceInstaller.ServiceIsInstalled(ApplicationData.ServiceData.ServiceName))
                                    {
                                        Console.WriteLine("Agent not installed. Kindly Install and try again");
                                    }
                                    else
                                    {
                                        Win32ServiceInstaller.Uninstall(ApplicationData.ServiceData.ServiceName);
                                        Console.WriteLine("Agent Service uninstalled successfully");
                                        LogUtil.Log(LogUtil.LOGLEVELINFO, $"Agent Service uninstalled successfully.");
                                        exitCode = 0;
                                    }
                                    
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine("Service failed to uninstall. Check logs");
                                    LogUtil.Log(LogUtil.LOGLEVELINFO, $"Service failed to uninstall due to {ex.Message}.");
                                }
                                ConsoleUtil.ExitFromCmd();
                                ConsoleUtil.FreeConsole();
                            }
                            break;
                        // An unknown command, for example a misspelled or differently cased one,
                        // prints the syntax and leaves the exit code at 1.
                        default:
                            ConsoleUtil.AttachConsole(-1);
                            Console.WriteLine("Correct syntax: AgentInstaller.exe install or update <Agent_key>");
                            ConsoleUtil.ExitFromCmd();
                            ConsoleUtil.FreeConsole();
                            break;
                    }

                }
            }
            #endregion

            // Every command-line path ends here: 0 when the command succeeded, 1 otherwise.
            Environment.Exit(exitCode);
        }

        
    }
}
