using System.IO;
using AgentInstaller.Utils.Installer;
using AgentLibrary.ApplicationData;
using AgentLibrary.utils;
using Win32ServiceInstaller = Installer.ServiceInstaller;

namespace AgentInstaller.Utils
{
    /// <summary>
    /// The numbers match the Windows service start types, so keep them unchanged.
    /// </summary>
    public enum ServiceBootFlag
    {
        Start = 0,
        SystemStart = 1,
        AutoStart = 2,
        DemandStart = 3,
        Disabled = 4
    }

    /// <summary>
    /// The numbers match the Windows service error-control levels.
    /// </summary>
    public enum ServiceError
    {
        Ignore = 0,
        Normal = 1,
        Severe = 2,
        Critical = 3
    }

    /// <summary>
    /// The wizard's and the command line's operations: the agent service, then the self service
    /// elevation once this call has put the service in place (or removed it, for an uninstall).
    /// </summary>
    public static class AgentInstallationUtil
    {
        public static string InstallAgent()
        {
            bool installed = Win32ServiceInstaller.ServiceIsInstalled(ServiceData.ServiceName);
            string result = AgentServiceInstaller.Install();
            if (!installed && Win32ServiceInstaller.ServiceIsInstalled(ServiceData.ServiceName))
            {
                result += "\n" + SelfServiceElevationInstaller.Install();
            }
            return result;
        }

        public static string ReinstallAgent()
        {
            return AgentServiceInstaller.Reinstall();
        }

        public static string UninstallAgent()
        {
            bool installed = Win32ServiceInstaller.ServiceIsInstalled(ServiceData.ServiceName);
            string result = AgentServiceInstaller.Uninstall();
            if (installed && !Win32ServiceInstaller.ServiceIsInstalled(ServiceData.ServiceName))
            {
                result += "\n" + SelfServiceElevationInstaller.Uninstall();
            }
            return result;
        }

        /// <summary>
        /// Copies the agent's files to the path chosen in the wizard when it differs from the
        /// installation path, and makes it the installation path.
        /// </summary>
        public static void MoveToInstallationDirectory()
        {
            string target = InstallationData.InstallationChangedPath;
            string source = InstallationData.InstallationPath;
            if (string.IsNullOrEmpty(target) || string.IsNullOrEmpty(source)
                || Path.GetFullPath(target).TrimEnd(Path.DirectorySeparatorChar) == Path.GetFullPath(source).TrimEnd(Path.DirectorySeparatorChar))
            {
                return;
            }
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            }
            LogUtil.Log(LogUtil.LOGLEVELINFO, string.Format("Agent files copied from {0} to {1}.", source, target));
            InstallationData.InstallationPath = target;
        }
    }
}
