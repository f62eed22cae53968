/*
 * Returns fixed success messages for installing and removing self service elevation and does no
 * other work.
 */
namespace AgentInstaller.Utils.Installer
{
    internal class SelfServiceElevationInstaller
    {
        internal static string Install()
        {
            return "Self Service elevation installed successfully";
        }

        internal static string Uninstall()
        {
            return "Self Service elevation uninstalled successfully";
        }
    }
}
