/*
 * Runs the installer program as a child process against a local registration server shared by the
 * class, then checks the settings file, the registry values Mono writes into the folder, the
 * service record, the stored token and the log. Configuration tests use a fresh copy of the build
 * folder each; install tests get theirs from Installer, which clears leftovers and points the
 * server port at the fixture. The token is read back by decrypting authtoken.dat with the key and
 * IV stored in that same file.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Agent.Tests
{
    /// <summary>install.exe (001_Installer) run as a process, as the README runs it.</summary>
    [Collection("agent server")]
    public class InstallerTests : IClassFixture<AgentServer>
    {
        private const string MEAgentKey = @"SOFTWARE\KMPAGENT\meagent";
        private readonly AgentServer server;

        public InstallerTests(AgentServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// All settings checked below sit under the meagent object of the JSON file.
        /// </summary>
        private static JToken Config(ProgramFolder folder) => JObject.Parse(folder.Read("KMPData.json"))["meagent"];

        [Fact]
        public void SetServerConfigSavesTypedValueAndSyncsLinkedFields()
        {
            using (var folder = new ProgramFolder("001_Installer"))
            {
                // Started from another folder, it edits the settings file beside it.
                folder.WorkingDirectory = Path.GetTempPath();
                // The full path is needed because the working directory no longer holds the
                // program; setting null afterwards sends later runs back to the copy.
                Assert.Contains("Configuration updated successfully.", folder.Run(folder.File("install.exe"), "setServerConfig", "ServerPort", "9443"));
                folder.WorkingDirectory = null;
                // Names match regardless of case: ServerPort here and serverport in Installer both
                // set the port.
                folder.Run("install.exe", "setServerConfig", "servername", "agents.example");
                folder.Run("install.exe", "setServerConfig", "serverip", "127.0.0.2");
                folder.Run("install.exe", "setServerConfig", "loglevel", "1");

                JToken config = Config(folder);
                // The port is stored as a JSON integer in configuration but copied as the string
                // 9443 to the server info and the registry.
                Assert.Equal(JTokenType.Integer, config["configuration"]["ServerPort"].Type);
                Assert.Equal(9443, (int)config["configuration"]["ServerPort"]);
                Assert.Equal("9443", (string)config["application_server_register"]["serverinfo"]["serversecureport"]);
                Assert.Equal("agents.example", (string)config["application_server_register"]["serverinfo"]["servername"]);
                Assert.Equal("127.0.0.2", (string)config["application_server_register"]["serverinfo"]["serveripaddress"]);
                Assert.Equal("9443", folder.RegistryValue(MEAgentKey, "DCServerSecurePort"));
                Assert.Equal("agents.example", folder.RegistryValue(MEAgentKey, "DCServerName"));
                Assert.Equal("127.0.0.2", folder.RegistryValue(MEAgentKey, "DCServerIPAddress"));
                // A loglevel of 1 appears as 3 in both registry log levels.
                Assert.Equal("3", folder.RegistryValue(MEAgentKey, "AccessLogLevel"));
                Assert.Equal("3", folder.RegistryValue(MEAgentKey, "TraceLogLevel"));
            }
        }

        [Fact]
        public void SetServerConfigRefusesUnknownPropertiesAndBadValues()
        {
            using (var folder = new ProgramFolder("001_Installer"))
            {
                // Each refused value below must leave the JSON text unchanged and write no
                // registry value.
                string before = folder.Read("KMPData.json");
                string unknown = folder.Run("install.exe", "setServerConfig", "orgagentkey", "x");
                Assert.Contains("Error: Property 'orgagentkey' cannot be changed.", unknown);
                Assert.Contains("Usage: setServerConfig <propname> <propvalue>", unknown);
                Assert.Contains("Error: Invalid IP address 'not-an-ip' for serverip.", folder.Run("install.exe", "setServerConfig", "serverip", "not-an-ip"));
                // The lower bound is 10: 9 is refused here and 10 is saved as an integer at the
                // end.
                Assert.Contains("Error: scheduleinterval must be at least 10.", folder.Run("install.exe", "setServerConfig", "scheduleinterval", "9"));
                Assert.Contains("Error: loglevel must be either 0 or 1.", folder.Run("install.exe", "setServerConfig", "loglevel", "2"));
                Assert.Contains("Usage:", folder.Run("install.exe", "setServerConfig", "serverport"));
                Assert.Equal(before, folder.Read("KMPData.json"));
                Assert.Null(folder.RegistryValue(MEAgentKey, "AccessLogLevel"));

                Assert.Contains("Configuration updated successfully.", folder.Run("install.exe", "setServerConfig", "scheduleinterval", "10"));
                Assert.Equal(10, (int)Config(folder)["configuration"]["ScheduleInterval"]);
            }
        }

        /// <summary>
        /// Each call returns a new copy that the caller must dispose.
        /// </summary>
        private ProgramFolder Installer()
        {
            var folder = new ProgramFolder("001_Installer");
            // What an earlier run from the build folder left there is no part of this one.
            File.Delete(folder.File("authtoken.dat"));
            File.Delete(folder.File("install.log"));
            // The port comes from the shared fixture, which learned it when the server started.
            folder.Run("install.exe", "setServerConfig", "serverport", server.Port.ToString());
            return folder;
        }

        /// <summary>
        /// authtoken.dat holds three Base64 lines, key, IV and ciphertext; decryption uses the
        /// Aes.Create defaults, CBC with PKCS7 padding, and reads the result as UTF-8.
        /// </summary>
        private static string StoredToken(ProgramFolder folder)
        {
            string[] lines = File.ReadAllLines(folder.File("authtoken.dat"));
            using (Aes aes = Aes.Create())
            {
                aes.Key = Convert.FromBase64String(lines[0]);
                aes.IV = Convert.FromBase64String(lines[1]);
                byte[] cipher = Convert.FromBase64String(lines[2]);
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        [Fact]
        public void InstallRegistersStoresTokenAndReinstallsWhenAlreadyRegistered()
        {
            using (var folder = Installer())
            {
                Assert.Contains("Installed Successfully", folder.Run("install.exe", "install", AgentServer.Key));
                string first = StoredToken(folder);
                Assert.Matches("^[0-9a-f]{32}$", first);
                Assert.Equal("SUCCESS", folder.RegistryValue(@"SOFTWARE\KMPAGENT", "INSTALLSTATUS"));
                Assert.Contains("Service started successfully", folder.Read("install.log"));
                // The service record lives in the scm folder that ADVAPI32_STATE_DIR points at; it
                // holds the quoted program path and state=4.
                string service = folder.Read("scm/KEYMANAGERPLUSAGENT");
                Assert.Contains("display=KeyManagerPlus Agent\npath=\"" + folder.File("ONPREMKMPAGENT.exe") + "\"\n", service);
                Assert.Contains("state=4", service);
                string header = folder.Read("mehostinterface.txt");
                Assert.Contains("container=CTR-02-KMPOP1 server=SVR-02-KMPOP1", header);
                // The host interface file carries a token of the same form and the local host name
                // as agentName.
                Assert.Matches("\\{\"MEAgent_Authtoken\":\"[0-9a-f]{32}\",\"agentName\":\"" + System.Net.Dns.GetHostName() + "\"\\} query=-1", header);

                // The host is registered now: ALREADY_AVAILABLE ends the run while the service
                // exists, and reinstalls once it is gone.
                Assert.DoesNotContain("Installed Successfully", folder.Run("install.exe", "install", AgentServer.Key));
                Assert.Contains("Service Already Available and Agetn Already availalble in DB", folder.Read("install.log"));
                // The refused second run keeps the first token.
                Assert.Equal(first, StoredToken(folder));
                // Removing the service record lets the next install proceed, and that install
                // issues a new token.
                File.Delete(folder.File("scm/KEYMANAGERPLUSAGENT"));
                Assert.Contains("Installed Successfully", folder.Run("install.exe", "install", AgentServer.Key));
                Assert.Contains("KEYMANAGERPLUSAGENT service not yet installed in this machine", folder.Read("install.log"));
                string second = StoredToken(folder);
                Assert.NotEqual(first, second);

                // reinstall replaces the token even though the service record exists.
                Assert.Contains("Installed Successfully", folder.Run("install.exe", "reinstall", AgentServer.Key));
                Assert.NotEqual(second, StoredToken(folder));
            }
        }

        [Fact]
        public void InstallFallsBackToServerIpAndRefusesAnUnknownKey()
        {
            using (var folder = Installer())
            {
                // A name under the reserved .invalid domain never resolves, so the log must show
                // the fallback to the configured IP, a successful ping and the refused key, with
                // no token written.
                folder.Run("install.exe", "setServerConfig", "servername", "no-such-host.invalid");
                Assert.DoesNotContain("Installed Successfully", folder.Run("install.exe", "install", "WRONG-KEY"));
                string log = folder.Read("install.log");
                Assert.Contains("Trying IP", log);
                Assert.Contains("Ping Test Success", log);
                Assert.Contains("Invalid Key", log);
                Assert.False(File.Exists(folder.File("authtoken.dat")));
            }
        }
    }
}
