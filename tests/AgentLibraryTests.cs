/*
 * AgentLibraryTest gives each test a fresh temporary Root, with Root/bin as the installation
 * folder, the INFO log level and an emptied PMPAgent registry key. Its static constructor points
 * the Mono registry, the netapi32 users file and the advapi32 service state at one temporary
 * folder shared by every test in the process. The tests here check several round trips: the
 * agent.conf file through AgentUtil, the installation path and token through the registry,
 * log-level filtering, and the failures of the file signature checks.
 */
using System;
using System.IO;
using System.Text;
using AgentLibrary.ApplicationData;
using AgentLibrary.utils;
using Microsoft.Win32;
using Xunit;

namespace Agent.Tests
{
    /// <summary>
    /// AgentLibrary keeps its state in static classes, so the tests that call it in this process
    /// share the server's collection and never run at once. Their registry is a folder of their
    /// own, and so are the stand-ins' files.
    /// </summary>
    public abstract class AgentLibraryTest : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder, for
        /// example the temp path plus "agent-lib-" and 32 hex digits.
        /// </summary>
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "agent-lib-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// A static constructor runs once, before the first instance is created. The variables are
        /// therefore set before any constructor touches Registry.LocalMachine at 377, and the other
        /// test files read the same users file and state folder.
        /// </summary>
        static AgentLibraryTest()
        {
            string state = Path.Combine(Path.GetTempPath(), "agent-lib-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(state, "registry"));
            Environment.SetEnvironmentVariable("NETAPI32_USERS_FILE", Path.Combine(state, "users"));
            Environment.SetEnvironmentVariable("ADVAPI32_STATE_DIR", Path.Combine(state, "scm"));
        }

        protected AgentLibraryTest()
        {
            InstallationData.InstallationPath = Path.Combine(Root, "bin");
            Directory.CreateDirectory(InstallationData.InstallationPath);
            AgentDetails.AgentLogLevel = LogUtil.LOGLEVELINFO;
            // The registry folder is shared by the whole process, so any token or path left by an
            // earlier test is removed here. With false as the second argument, a missing key is
            // not an error.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\PMPAgent", false);
        }

        public virtual void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }

    [Collection("agent server")]
    public class AgentLibraryTests : AgentLibraryTest
    {
        [Fact]
        public void AgentConfWrittenByTheWizardIsLoadedChangedSavedAndLoadedAgain()
        {
            string conf = Path.Combine(Root, "conf");
            Directory.CreateDirectory(conf);
            // As App.xaml.cs writes it: bare line feeds.
            File.WriteAllText(Path.Combine(conf, "agent.conf"), string.Format("agentType={0}\nServerName={1}\nServerPort={2}\nScheduleInterval={3}\nuserAddScheduleInterval={4}\nUserName={5}\nOSType={6}\nOrgAgentKey={7}\nVersion={8}\nfetchDisabledAccount={9}\naccountFilter={10}\nTrustedCertificate={11}",
                "Windows", "server.local", "9443", "30", "120", "admin", "WindowsDomain", "org-1", "2.0", true, "^svc_", "no"));
            // GetFullPath on both sides lets the paths compare equal even if AgentConfFilePath is
            // built with relative parts.
            Assert.Equal(Path.GetFullPath(Path.Combine(conf, "agent.conf")), Path.GetFullPath(AppData.AgentConfFilePath));

            AgentUtil.LoadAgentConf();
            Assert.Equal("server.local", AgentDetails.ServerName);
            Assert.Equal("9443", AgentDetails.ServerPort);
            Assert.Equal("30", AgentDetails.ScheduleInterval);
            Assert.Equal("120", AgentDetails.UserAddScheduleInterval);
            Assert.Equal("WindowsDomain", AgentDetails.OSType);
            // The text "True" written by string.Format is read back as the bool true.
            Assert.True(AgentDetails.FetchDisabledAccount);
            Assert.Equal("^svc_", AgentDetails.AccountFilter);
            Assert.Equal("no", AgentDetails.TrustedCertificate);
            Assert.Equal("https://server.local:9443", ServerData.BaseUri);

            AgentDetails.ServerName = "other.local";
            AgentDetails.FetchDisabledAccount = false;
            AgentDetails.AgentLogLevel = LogUtil.LOGLEVELDEBUG;
            AgentDetails.ListenerTimeout = "90";
            AgentUtil.SaveAgentDetailsinConfFile();
            // The in-memory values are overwritten after saving, so the second load must restore
            // every one of them from the file, for example ServerName going from null back to
            // "other.local".
            AgentDetails.ServerName = AgentDetails.ListenerTimeout = null;
            AgentDetails.FetchDisabledAccount = true;
            AgentDetails.AgentLogLevel = LogUtil.LOGLEVELINFO;

            AgentUtil.LoadAgentConf();
            Assert.Equal("other.local", AgentDetails.ServerName);
            // ServerPort and AccountFilter were never changed, so they also survive the save.
            Assert.Equal("9443", AgentDetails.ServerPort);
            Assert.False(AgentDetails.FetchDisabledAccount);
            Assert.Equal("90", AgentDetails.ListenerTimeout);
            Assert.Equal(LogUtil.LOGLEVELDEBUG, AgentDetails.AgentLogLevel);
            Assert.Equal("^svc_", AgentDetails.AccountFilter);
        }

        [Fact]
        public void InstallationPathAndTokenRoundTripThroughTheRegistry()
        {
            // The key was deleted in the constructor, so Key is false here.
            Assert.False(RegistryUtils.GetAuthtokenFromRegistry().Key);

            string path = InstallationData.InstallationPath;
            RegistryUtils.SaveInstallationPathInRegistry();
            // Once the installation path is saved, the key exists, so Key is true while Value
            // stays null because no token has been written yet.
            Assert.Equal(new System.Collections.Generic.KeyValuePair<bool, string>(true, null), RegistryUtils.GetAuthtokenFromRegistry());
            InstallationData.InstallationPath = null;
            RegistryUtils.GetInstallationPathinRegistry();
            Assert.Equal(path, InstallationData.InstallationPath);

            // The progress builder comes back in the result with its earlier text kept at the
            // front.
            var saved = RegistryUtils.AddAgentValuesInRegistry(new StringBuilder("Installing the Agent...\n"), "token-1");
            Assert.True(saved.Key);
            Assert.StartsWith("Installing the Agent...\n", saved.Value.ToString());
            var token = RegistryUtils.GetAuthtokenFromRegistry();
            Assert.True(token.Key);
            Assert.Equal("token-1", token.Value);
        }

        [Fact]
        public void DebugMessagesAreLoggedOnlyAtTheDebugLevel()
        {
            LogUtil.Log(LogUtil.LOGLEVELINFO, "info one");
            // The constructor set the INFO level, so this DEBUG line is dropped. Only after the
            // level is raised does the next one reach logs/agent.log, with lines prefixed by
            // "[LEVEL]".
            LogUtil.Log(LogUtil.LOGLEVELDEBUG, "debug one");
            AgentDetails.AgentLogLevel = LogUtil.LOGLEVELDEBUG;
            LogUtil.Log(LogUtil.LOGLEVELDEBUG, "debug two");
            string log = File.ReadAllText(Path.Combine(InstallationData.InstallationPath, "logs", "agent.log"));
            Assert.Contains("[INFO] info one", log);
            Assert.DoesNotContain("debug one", log);
            Assert.Contains("[DEBUG] debug two", log);
        }

        [Fact]
        public void UnsignedOrMissingAgentFilesFailTheSignatureCheck()
        {
            string errorMessage, subject;
            Assert.False(SecurityUtils.VerifyAllAgentFileSignature(out errorMessage));
            // With nothing installed, the error names AgentInstaller.exe, the first of the three
            // names checked.
            Assert.Equal("AgentInstaller.exe is missing in the installation directory.", errorMessage);

            // This build is unsigned: copies of its own assemblies stand for the agent's files.
            string built = typeof(AgentUtil).Assembly.Location;
            // Copies of one built assembly are placed under all three names that the check looks
            // for.
            foreach (string name in new[] { "AgentInstaller.exe", ServiceData.ExeName, "AgentLibrary.dll" })
                File.Copy(built, Path.Combine(InstallationData.InstallationPath, name));
            Assert.False(SecurityUtils.VerifyAllAgentFileSignature(out errorMessage));
            Assert.Equal("AgentInstaller.exe is not signed or its signature is invalid.", errorMessage);
            Assert.False(SecurityUtils.VerifyServiceAgentFileSignature(out subject));
            // When the service file's check fails, no signer subject is returned.
            Assert.Null(subject);
        }
    }
}
