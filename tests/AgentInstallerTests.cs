using System;
using System.IO;
using System.Text;
using AgentInstaller.Utils;
using AgentLibrary.ApplicationData;
using AgentLibrary.utils;
using Xunit;
using ServiceInstaller = Installer.ServiceInstaller;
using ServiceState = Installer.ServiceState;

namespace Agent.Tests
{
    /// <summary>
    /// 003's operations below the windows, in this process, with the service manager stand-in.
    /// The agent's files are copies of this build's PMPAgentService.exe. AgentServiceInstaller
    /// joins the path and file name with '\', which Mono 6.8 no longer maps, so the installation
    /// folder's parent also holds that joined name as a file of its own.
    /// </summary>
    public abstract class AgentInstallerTest : AgentLibraryTest
    {
        /// <summary>
        /// A field initializer, so the directory is captured before the constructor changes it and
        /// Dispose can put it back.
        /// </summary>
        private readonly string previousDirectory = Directory.GetCurrentDirectory();

        protected AgentInstallerTest()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ServiceData.ExeName);
            // File.Copy does not overwrite, which works only because Root is a new folder for
            // every test instance.
            File.Copy(exe, Path.Combine(InstallationData.InstallationPath, ServiceData.ExeName));
            // On Linux '\' is an ordinary file-name character, so this creates a file in Root
            // whose name is literally "bin\" followed by ExeName, next to the bin folder.
            File.Copy(exe, InstallationData.InstallationPath + "\\" + ServiceData.ExeName);
            Directory.SetCurrentDirectory(InstallationData.InstallationPath);
            if (ServiceInstaller.ServiceIsInstalled(ServiceData.ServiceName)) ServiceInstaller.Uninstall(ServiceData.ServiceName);
            // These statics are changed by tests (WRONG-ORG at 265, OtherKey at 309), so they are
            // reset for every test.
            AgentDetails.OrgAgentKey = "";
            InstallationData.InstallationKey = AgentServer.Key;
        }

        /// <summary>
        /// This is called from the derived constructors, which run after this base constructor, so
        /// the server port and installation type it sets are not overwritten.
        /// </summary>
        protected void UseServer(AgentServer server, int installationType)
        {
            AgentDetails.ServerName = "localhost";
            AgentDetails.ServerPort = server.Port.ToString();
            InstallationData.InstallationType = installationType;
        }

        /// <summary>
        /// Only Value is taken. When the registry holds no token it is null, and the Assert.Matches
        /// calls that use it then fail.
        /// </summary>
        protected static string Token() => RegistryUtils.GetAuthtokenFromRegistry().Value;

        public override void Dispose()
        {
            // Restoring first means the process is not left inside the folder that base.Dispose is
            // about to delete.
            Directory.SetCurrentDirectory(previousDirectory);
            base.Dispose();
        }
    }

    [Collection("agent server")]
    public class InstallAgentTests : AgentInstallerTest, IClassFixture<AgentServer>
    {
        public InstallAgentTests(AgentServer server)
        {
            UseServer(server, InstallationType.Install);
        }

        [Fact]
        public void InstallRegistersAndStartsTheServiceOnceAndReportsTheServersRefusals()
        {
            InstallationData.InstallationKey = "WRONG-KEY";
            // With a wrong installation key the server's refusal is returned right after the
            // progress line, with no trailing newline.
            Assert.Equal("Installing the Agent...\nInvalid user or Invalid installation key", AgentInstallationUtil.InstallAgent());
            InstallationData.InstallationKey = AgentServer.Key;
            AgentDetails.OrgAgentKey = "WRONG-ORG";
            // With a wrong organization key the install is refused too, and the next assert shows
            // no service was registered.
            Assert.Equal("Installing the Agent...\nInvalid Organization Agent Key\n", AgentInstallationUtil.InstallAgent());
            Assert.False(ServiceInstaller.ServiceIsInstalled(ServiceData.ServiceName));
            AgentDetails.OrgAgentKey = AgentServer.OrgKey;

            string result = AgentInstallationUtil.InstallAgent();
            Assert.Contains("Installed successfully\nStarting the service...\nService started successfully...\n", result);
            Assert.EndsWith("Self Service elevation installed successfully", result);
            Assert.Matches("^[0-9a-f]{32}$", Token());
            Assert.Equal(ServiceState.Running, ServiceInstaller.GetServiceStatus(ServiceData.ServiceName));
            Assert.Contains("path=\"" + InstallationData.InstallationPath + "\\" + ServiceData.ExeName + "\"  \"" + InstallationData.InstallationPath + "\"\n",
                File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("ADVAPI32_STATE_DIR"), ServiceData.ServiceName)));

            // This message lacks the "Installing the Agent..." prefix, so the check for an
            // installed service comes before any progress text.
            Assert.Equal("Agent is already installed kindly uninstall and try again.", AgentInstallationUtil.InstallAgent());

            ServiceInstaller.Uninstall(ServiceData.ServiceName);
            // With only the service removed, the server still knows this host, so the install
            // stops there and no service is registered again.
            Assert.StartsWith("Installing the Agent...\nAgent already available in the server", AgentInstallationUtil.InstallAgent());
            Assert.False(ServiceInstaller.ServiceIsInstalled(ServiceData.ServiceName));
        }
    }

    [Collection("agent server")]
    public class ReinstallAgentTests : AgentInstallerTest, IClassFixture<AgentServer>
    {
        public ReinstallAgentTests(AgentServer server)
        {
            UseServer(server, InstallationType.ReInstall);
        }

        [Fact]
        public void ReinstallInstallsOrRestartsTheServiceWithAFreshToken()
        {
            // With no service installed yet, a reinstall installs it and then starts it.
            string result = AgentInstallationUtil.ReinstallAgent();
            Assert.Contains("Trying to install and start the service\nInstalled successfully\n", result);
            Assert.EndsWith("Agent service started", result);
            string first = Token();

            ServiceInstaller.StopService(ServiceData.ServiceName);
            Assert.Equal(ServiceState.Stopped, ServiceInstaller.GetServiceStatus(ServiceData.ServiceName));
            // With a stopped service present, a reinstall only starts it, and the next assert
            // shows it gets a new token.
            Assert.EndsWith("Trying to start the service\nAgent service started", AgentInstallationUtil.ReinstallAgent());
            Assert.Equal(ServiceState.Running, ServiceInstaller.GetServiceStatus(ServiceData.ServiceName));
            Assert.NotEqual(first, Token());

            // The host is registered under the first key.
            InstallationData.InstallationKey = AgentServer.OtherKey;
            // The failure leaves the already running service as it was.
            Assert.Equal("Reinstalling the Agent...\nAgent authentication failed\n", AgentInstallationUtil.ReinstallAgent());
            Assert.Equal(ServiceState.Running, ServiceInstaller.GetServiceStatus(ServiceData.ServiceName));
        }
    }

    [Collection("agent server")]
    public class UninstallAgentTests : AgentInstallerTest
    {
        [Fact]
        public void UninstallRemovesAnInstalledServiceOnly()
        {
            Assert.Equal("Agent service uninstall failed. Agent not installed", AgentInstallationUtil.UninstallAgent());

            // The service is installed directly, bypassing the server, with the bare exe name and
            // a throwaway log builder.
            ServiceInstaller.InstallAndStart(ServiceData.ServiceName, ServiceData.DisplayName, ServiceData.ExeName, new StringBuilder());
            Assert.Equal(ServiceState.Running, ServiceInstaller.GetServiceStatus(ServiceData.ServiceName));
            Assert.Equal("Agent service uninstalled successfully\nSelf Service elevation uninstalled successfully", AgentInstallationUtil.UninstallAgent());
            Assert.Equal(ServiceState.NotFound, ServiceInstaller.GetServiceStatus(ServiceData.ServiceName));
        }

        [Fact]
        public void AgentFilesMoveToAChangedInstallationPath()
        {
            string source = InstallationData.InstallationPath;
            // Moving to the path it is already in leaves InstallationPath unchanged.
            InstallationData.InstallationChangedPath = source;
            AgentInstallationUtil.MoveToInstallationDirectory();
            Assert.Equal(source, InstallationData.InstallationPath);

            // The new folder is under Root, so Dispose removes it along with everything else.
            InstallationData.InstallationChangedPath = Path.Combine(Root, "moved");
            AgentInstallationUtil.MoveToInstallationDirectory();
            Assert.Equal(InstallationData.InstallationChangedPath, InstallationData.InstallationPath);
            Assert.True(File.Exists(Path.Combine(Root, "moved", ServiceData.ExeName)));
        }
    }
}
