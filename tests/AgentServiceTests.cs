/*
 * AgentServiceHostTests starts each built service exe under mono-service in its own program
 * folder, with registry values and a conf folder, and waits until the service has logged its stop
 * and is idle. It then sends SIGTERM and returns the log. AgentServiceTests, in the shared server
 * collection, gets a fresh token from the AgentServer fixture for each test. It then calls the
 * service's library methods for authentication, local account listing, account upload and job
 * processing. Their effects on the server are checked through the servlet's AgentStatus request,
 * and jobs are queued through its QueueJob request.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using AgentLibrary.ApplicationData;
using AgentLibrary.utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Agent.Tests
{
    /// <summary>The agent service hosts under mono-service, as the README starts them.</summary>
    public class AgentServiceHostTests
    {
        private static string StartAndStop(string project, string exe)
        {
            using (var folder = new ProgramFolder(project))
            {
                // The key is laid out as Mono's file registry keeps it: a lower-case key folder
                // holding values.xml. It gives the service its InstallationPath and an Authtoken.
                string key = Path.Combine(folder.File("registry"), "LocalMachine", "software", "pmpagent");
                Directory.CreateDirectory(key);
                File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"InstallationPath\" type=\"string\">" + folder.Path + "</value><value name=\"Authtoken\" type=\"string\">token</value></values>");
                // A conf folder is made as a sibling of the program folder, the same layout in
                // which AgentLibraryTests finds agent.conf.
                Directory.CreateDirectory(folder.File("../conf"));
                // mono-service leaves a daemon behind, so its output is not waited for.
                var info = new ProcessStartInfo("mono-service", "-l:" + folder.File("lock") + " " + exe) { WorkingDirectory = folder.Path, UseShellExecute = false };
                // UseShellExecute is false, which is required for the child to receive these
                // environment variables.
                foreach (var pair in folder.Environment) info.EnvironmentVariables[pair.Key] = pair.Value;
                // Only the mono-service launcher is waited for; the service itself keeps running.
                Process.Start(info).WaitForExit();
                string pid = null;
                // mono-service catches SIGTERM only once OnStart has returned and its main thread polls for signals;
                // a SIGTERM before that ends it, or is counted but never wakes it.
                for (int i = 0; i < 100 && !(folder.Read("logs/agent.log").Contains("Service stopped") && (pid = folder.Read("lock").Trim()).Length > 0 && File.ReadAllText("/proc/" + pid + "/wchan").Contains("poll")); i++) Thread.Sleep(100);
                Assert.False(string.IsNullOrEmpty(pid), "no lock file: " + folder.Read("logs/agent.log"));
                // kill with no option sends SIGTERM.
                Process.Start("kill", pid).WaitForExit();
                // The lock file disappearing marks the service's exit. A timeout here does not
                // fail the test; the log assertions decide.
                for (int i = 0; i < 100 && File.Exists(folder.File("lock")); i++) Thread.Sleep(100);
                return folder.Read("logs/agent.log");
            }
        }

        [Theory]
        [InlineData("005_PMPAgentServiceProject", "PMPAgentService.exe")]
        [InlineData("004_ONPREMKMPAGENT", "ONPREMKMPAGENT.exe")]
        public void ServiceStartsStopsAtTheSignatureCheckAndStopsOnSigterm(string project, string exe)
        {
            string log = StartAndStop(project, exe);
            Assert.Contains("[INFO] Service started at", log);
            // Both projects report the file PMPAgentService.exe.
            Assert.Contains("PMPAgentService.exe is not signed or its signature is invalid.", log);
            Assert.Contains("[INFO] Exited while validating signature", log);
            // Splitting on the phrase counts its occurrences: "a Service stopped at b Service
            // stopped at c" gives 3 parts, hence 2 stops, one after the signature check and one on
            // SIGTERM.
            Assert.Equal(2, log.Split(new[] { "Service stopped at" }, StringSplitOptions.None).Length - 1);
        }
    }

    /// <summary>
    /// Behind the signature check: the calls AgentService makes, through the same classes, against
    /// the server stand-in and the netapi32 stand-in's users file.
    /// </summary>
    [Collection("agent server")]
    public class AgentServiceTests : AgentLibraryTest, IClassFixture<AgentServer>
    {
        private readonly string token;

        public AgentServiceTests(AgentServer server)
        {
            AgentDetails.ServerName = "localhost";
            AgentDetails.ServerPort = server.Port.ToString();
            AgentDetails.OrgAgentKey = "";
            AgentDetails.AccountFilter = "";
            AgentDetails.FetchDisabledAccount = false;
            InstallationData.InstallationType = InstallationType.ReInstall;
            InstallationData.InstallationKey = AgentServer.Key;
            // The server details, installation type and key must be set before this request, which
            // builds its parameters from them.
            token = ServerUtils.getAuthtoken(InstallationData.InstallationRequestParameter);
            // The third field of each line is the password (see 604). The 1 in the second field
            // marks a disabled account, as the filtering at 570 shows.
            File.WriteAllLines(Environment.GetEnvironmentVariable("NETAPI32_USERS_FILE"), new[] { "alice:0:old", "bob:1:old", "svc_web:0:old", "svc_old:1:old" });
        }

        private static string Servlet(string query) => RequestCallManager.GetRequest(ServerData.BaseUri + "/servlet/AgentServlet", query);

        private static JObject Status() => JObject.Parse(Servlet("RequestType=AgentStatus&agentname=" + Environment.MachineName));

        /// <summary>
        /// The job is escaped because its '#' characters would otherwise start a URI fragment.
        /// </summary>
        private static void Queue(string job) => Assert.Equal("QUEUED", Servlet("RequestType=QueueJob&agentname=" + Environment.MachineName + "&job=" + Uri.EscapeDataString(job)));

        [Fact]
        public void AgentAuthenticatesWithItsTokenOnly()
        {
            Assert.Matches("^[0-9a-f]{32}$", token);
            Assert.True(ServerUtils.AuthenticateAgent(token));
            Assert.False(ServerUtils.AuthenticateAgent("not-" + token));
        }

        [Fact]
        public void LocalAccountsFollowTheDisabledAndFilterRules()
        {
            // With disabled accounts left out, bob and svc_old are dropped. Enabling them gives
            // all four in file order, the regex ^svc_ keeps svc_web and svc_old, and turning
            // disabled accounts off again leaves svc_web.
            Assert.Equal(new List<string> { "alice", "svc_web" }, WindowsUtils.GetUserAccountsofLocalMachine());
            AgentDetails.FetchDisabledAccount = true;
            Assert.Equal(new List<string> { "alice", "bob", "svc_web", "svc_old" }, WindowsUtils.GetUserAccountsofLocalMachine());
            AgentDetails.AccountFilter = "^svc_";
            Assert.Equal(new List<string> { "svc_web", "svc_old" }, WindowsUtils.GetUserAccountsofLocalMachine());
            AgentDetails.FetchDisabledAccount = false;
            Assert.Equal(new List<string> { "svc_web" }, WindowsUtils.GetUserAccountsofLocalMachine());
        }

        [Fact]
        public void AccountsAndAddTimeReachTheServer()
        {
            Assert.True(ServerUtils.AddAccounts(WindowsUtils.GetUserAccountsofLocalMachine(), token));
            Assert.True(ServerUtils.UpdateuserAddTime(token));
            JObject status = Status();
            Assert.Equal(new[] { "alice", "svc_web" }, status["accounts"].ToObject<string[]>());
            // The add time is stored as an integer.
            Assert.Equal(JTokenType.Integer, status["userAddTime"].Type);

            // A bad token makes both calls return false.
            Assert.False(ServerUtils.AddAccounts(new List<string> { "carol" }, "bad-token"));
            Assert.False(ServerUtils.UpdateuserAddTime("bad-token"));
        }

        [Fact]
        public void JobsAreFetchedDoneAndReported()
        {
            // Fields are separated by "#___#"; the second field is the job id that appears in the
            // results.
            Queue("FREEZEAGENT#___#now#___#5");
            Queue("PASSWORDRESET#___#7#___#alice#___#N3w-secret");
            Queue("PASSWORDRESET#___#8#___#nobody#___#x");
            Queue("REBOOT#___#9");
            string jobs = ServerUtils.FetchJobString(token);
            Assert.StartsWith("FREEZEAGENT#___#now#___#5\n", jobs);
            // A second fetch returns an empty string, so fetching drains the queue.
            Assert.Equal("", ServerUtils.FetchJobString(token));

            WindowsUtils.ProcessJobString(jobs, token);
            // The reset for alice rewrites her line in the users file with the new password.
            Assert.Contains("alice:0:N3w-secret", File.ReadAllLines(Environment.GetEnvironmentVariable("NETAPI32_USERS_FILE")));
            JArray results = (JArray)Status()["results"];
            // FREEZEAGENT reports no result, so the three results are: alice's reset succeeded,
            // the unknown user nobody failed, and REBOOT failed as an unknown job.
            Assert.Equal(3, results.Count);
            Assert.Equal("7 SUCCESS", results[0]["jobId"] + " " + results[0]["status"]);
            Assert.Equal("8 FAILED", results[1]["jobId"] + " " + results[1]["status"]);
            Assert.Equal("9 FAILED", results[2]["jobId"] + " " + results[2]["status"]);
            Assert.Equal("Unknown job REBOOT", (string)results[2]["message"]);
        }
    }
}
