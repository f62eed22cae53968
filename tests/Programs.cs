/*
 * Supplies the fixtures the program tests share. ProgramFolder copies one project's build output
 * into a fresh temporary folder, routes the programs' state files into that copy through
 * environment variables, runs executables there under mono and reads back files and registry
 * values. AgentServer starts the Python registration server once per test class, learns its port
 * from the first output line and kills it on disposal; the collection definition keeps its users
 * from running in parallel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Agent.Tests
{
    /// <summary>
    /// Runs the built programs under Mono, each in a copy of its build folder, with the stand-ins'
    /// state (service manager, registry, host agent file) kept inside that copy.
    /// </summary>
    public class ProgramFolder : IDisposable
    {
        /// <summary>
        /// Found once by walking up from the test binaries to the folder holding Agent.sln.
        /// </summary>
        public static readonly string Root = FindRoot();
        public readonly string Path;
        public readonly Dictionary<string, string> Environment = new Dictionary<string, string>();
        /// <summary>Where Run starts the program; its own folder when null.</summary>
        public string WorkingDirectory;

        public ProgramFolder(string project)
        {
            // The configuration is the test output folder's own name: .../bin/Release/ trims to
            // .../bin/Release and yields Release, so the copy comes from the project's
            // bin/Release.
            string configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\')).Name;
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "agent-test-" + Guid.NewGuid().ToString("N"));
            Copy(System.IO.Path.Combine(Root, project, "bin", configuration), Path);
            // These variables point each state file into the copy, so those files are not shared
            // between copies; MONO_REGISTRY_PATH moves Mono's registry there too.
            Environment["ADVAPI32_STATE_DIR"] = File("scm");
            Environment["MEHOSTINTERFACE_FILE"] = File("mehostinterface.txt");
            Environment["MONO_REGISTRY_PATH"] = File("registry");
            Environment["IIS_SITES_FILE"] = File("sites.xml");
            Environment["NETAPI32_CONNECTIONS_FILE"] = File("connections");
        }

        public string File(string name) => System.IO.Path.Combine(Path, name);

        /// <summary>
        /// A missing file reads as empty, so before-and-after comparisons need no existence check.
        /// </summary>
        public string Read(string name) => System.IO.File.Exists(File(name)) ? System.IO.File.ReadAllText(File(name)) : "";

        /// <summary>Runs "mono exe args" in the folder and returns what it printed.</summary>
        public string Run(string exe, params string[] args)
        {
            // Each argument is wrapped in double quotes so a value with spaces, such as a site
            // name, arrives as one argument.
            var info = new ProcessStartInfo("mono", exe + " " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = WorkingDirectory ?? Path,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // Entries added to Environment apply to this call and every later one.
            foreach (var pair in Environment) info.EnvironmentVariables[pair.Key] = pair.Value;
            using (var process = Process.Start(info))
            {
                // Standard output is read to its end first, so all error text follows it in the
                // result.
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                Assert.True(process.WaitForExit(120000), exe + " did not end");
                return output;
            }
        }

        /// <summary>A registry value as Mono stores it under MONO_REGISTRY_PATH, or null.</summary>
        public string RegistryValue(string key, string name)
        {
            // Key segments are lowercased and become folders: SOFTWARE\A\b maps to
            // registry/LocalMachine/software/a/b/values.xml.
            string file = System.IO.Path.Combine(new[] { File("registry"), "LocalMachine" }.Concat(key.ToLowerInvariant().Split('\\')).Concat(new[] { "values.xml" }).ToArray());
            if (!System.IO.File.Exists(file)) return null;
            // Returns the text between the value tags whatever the type attribute says; a value
            // not in the file gives null.
            Match match = Regex.Match(System.IO.File.ReadAllText(file), "<value name=\"" + Regex.Escape(name) + "\"\\s+type=\"\\w+\">([^<]*)</value>");
            return match.Success ? match.Groups[1].Value : null;
        }

        public void Dispose()
        {
            // An IOException while deleting is ignored so disposal never fails a test.
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from)) System.IO.File.Copy(file, System.IO.Path.Combine(to, System.IO.Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from)) Copy(dir, System.IO.Path.Combine(to, System.IO.Path.GetFileName(dir)));
        }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!System.IO.File.Exists(System.IO.Path.Combine(dir.FullName, "Agent.sln"))) dir = dir.Parent;
            return dir.FullName;
        }
    }

    /// <summary>
    /// The agent server stand-in (stubs/agentserver/server.py), started for one test class with
    /// the install keys it accepts. Each start trusts a new certificate, so the classes that use
    /// it share one collection and never run at once.
    /// </summary>
    public class AgentServer : IDisposable
    {
        public const string Key = "TESTKEY-1";
        public const string OtherKey = "TESTKEY-2";
        public const string OrgKey = "ORG-1";
        public readonly int Port;
        private readonly Process process;

        public AgentServer()
        {
            // Both install keys and the organisation key go to the server on its command line;
            // standard error is left to the runner's console.
            var info = new ProcessStartInfo("python3", "\"" + System.IO.Path.Combine(ProgramFolder.Root, "stubs", "agentserver", "server.py") + "\" --keys " + Key + "," + OtherKey + " --org-key " + OrgKey)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = false,
            };
            process = Process.Start(info);
            // Blocks until the first line arrives; a server that exits gives null, read as empty
            // so the assertion reports it.
            string line = process.StandardOutput.ReadLine() ?? "";
            Match match = Regex.Match(line, @"LISTENING 127\.0\.0\.1:(\d+)");
            Assert.True(match.Success, "server stand-in did not start: " + line);
            Port = int.Parse(match.Groups[1].Value);
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException when the process has already exited, and that
            // case is ignored.
            try { process.Kill(); } catch (InvalidOperationException) { }
        }
    }

    /// <summary>
    /// DisableParallelization also keeps this collection from running alongside any other
    /// collection.
    /// </summary>
    [CollectionDefinition("agent server", DisableParallelization = true)]
    public class AgentServerCollection { }
}
