/*
 * Runs the agent installation from the command line: attaches a console, performs an install or
 * reinstall according to InstallationData.InstallationType, prints the result, then exits and
 * releases the console. Any other installation type prints nothing.
 */
using AgentLibrary.ApplicationData;
using AgentLibrary.utils;
using AgentInstaller.Utils;

namespace AgentInstaller.Handler
{
    class InstallationHandler
    {
        public static void Installviacmd()
        {
            ConsoleUtil.AttachConsole(-1); // attach the console
            if (InstallationData.InstallationType == InstallationType.Install)
            {
                try
                {
                    string data = AgentInstallationUtil.InstallAgent();
                    // A null or empty result from InstallAgent is reported as a failure instead of
                    // being printed.
                    if (!string.IsNullOrEmpty(data))
                    {
                        System.Console.WriteLine(data.Trim());
                    }
                    else
                    {
                        System.Console.WriteLine("Service installation Failed");
                    }
                }
                catch (System.Exception e)
                {
                    // Only the exception message is printed, and execution still reaches the exit
                    // below.
                    System.Console.WriteLine(e.Message);
                }
            }
            else if (InstallationData.InstallationType == InstallationType.ReInstall)
            {
                System.Console.WriteLine(AgentInstallationUtil.ReinstallAgent().Trim());
            }
            ConsoleUtil.ExitFromCmd();
            ConsoleUtil.FreeConsole();
        }
    }
}
