/*
 * Drives the certificate-store program through its command-line verbs as a child process and
 * checks what it prints and the files it changes. The constructor writes a two-site IIS
 * configuration, creates a key and self-signed certificate with OpenSSL, derives the SHA-1
 * thumbprint and imports the certificate into a per-instance store, so every test starts with it
 * present. The stores live under Mono's machine certificate directory rather than the copied
 * folder, so Dispose removes them by their name prefix before deleting the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Agent.Tests
{
    /// <summary>CertStore.exe (002_part) run as a process, with the IIS and network stand-ins.</summary>
    public class CertStoreTests : IDisposable
    {
        /// <summary>
        /// Both sites are started; the first has one plain http binding on port 80 and the second
        /// has none, so binding tests start from an empty list.
        /// </summary>
        private const string Sites = "<sites><site name=\"Default Web Site\" state=\"Started\"><binding protocol=\"http\" bindingInformation=\"*:80:\" /></site><site name=\"Shop\" state=\"Started\" /></sites>";
        private readonly ProgramFolder folder = new ProgramFolder("002_part");
        // Mono keeps LocalMachine stores as folders of these literal names.
        private readonly string machine = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly string thumbprint;

        public CertStoreTests()
        {
            File.WriteAllText(folder.File("sites.xml"), Sites);
            OpenSsl("req -x509 -newkey rsa:2048 -nodes -days 5 -subj /CN=shop.local -keyout key.pem -out cert.pem");
            // The PEM key and certificate from the previous call must exist first; -legacy selects
            // OpenSSL's older PKCS#12 encryption algorithms.
            OpenSsl("pkcs12 -export -legacy -in cert.pem -inkey key.pem -out cert.pfx -passout pass:secret");
            // OpenSSL prints a line like SHA1 Fingerprint=AB:CD:EF; the text after the equals sign
            // loses its colons and trailing newline, giving ABCDEF.
            thumbprint = Regex.Replace(OpenSsl("x509 -in cert.pem -noout -fingerprint -sha1").Split('=')[1], "[:\\s]", "");
            Assert.Contains("Certificates successfully imported", Run("addCertificate", machine + "\\My", "cert.pem"));
        }

        private string Run(params string[] args) => folder.Run("CertStore.exe", args);

        /// <summary>
        /// Returns only standard output; standard error is read and discarded, and the exit code is
        /// not examined.
        /// </summary>
        private string OpenSsl(string args)
        {
            var info = new ProcessStartInfo("openssl", args) { WorkingDirectory = folder.Path, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private string Bindings() => Run("listBindings", machine, "Shop");

        public void Dispose()
        {
            foreach (string store in Directory.GetDirectories("/etc/mono/certstore/certs", machine + "*")) Directory.Delete(store, true);
            folder.Dispose();
        }

        [Fact]
        public void CertificateStoresListAddAndFind()
        {
            string pem = Run("certificates", machine + "\\My");
            Assert.Contains(machine + "\\My Store Opened.", pem);
            Assert.Contains("-----BEGIN CERTIFICATE-----", pem);
            // A certificate comes back as PEM only when its common name matches the given one.
            Assert.Contains("-----BEGIN CERTIFICATE-----", Run("certificates_cn", machine + "\\My", "shop.local"));
            Assert.DoesNotContain("-----BEGIN CERTIFICATE-----", Run("certificates_cn", machine + "\\My", "other.local"));
            // Found by its subject's common name, not its issuer's.
            OpenSsl("req -x509 -newkey rsa:2048 -nodes -days 5 -subj /CN=signed.local -CA cert.pem -CAkey key.pem -keyout signed.key -out signed.pem");
            Run("addCertificate", machine + "\\My", "signed.pem");
            Assert.Contains("-----BEGIN CERTIFICATE-----", Run("certificates_cn", machine + "\\My", "signed.local"));

            // The import succeeds into the existing store and the store list then shows a Root
            // store for the machine; aimed at a store named Pfx, it is refused because that store
            // does not exist.
            Assert.Contains("Certificates successfully imported", Run("addPFXCertificate", "cert.pfx", "secret", machine + "\\My", "Root"));
            Assert.Contains("Store " + machine + "\\Pfx doesn't exists", Run("addPFXCertificate", "cert.pfx", "secret", machine + "\\Pfx", "Root"));
            string stores = Run("storeList", machine);
            Assert.Contains("---BEGIN KMP SERVICE---", stores);
            Assert.Contains(machine + "\\Root", stores);
            Assert.Contains("Please mention {storeName}", Run("certificates"));
        }

        [Fact]
        public void CopyFileCopiesSourceToDestination()
        {
            // copyFile takes the destination first and the source second.
            Assert.Contains("File copied successfully", Run("copyFile", folder.File("copy.pem"), folder.File("cert.pem")));
            Assert.Equal(folder.Read("cert.pem"), folder.Read("copy.pem"));
        }

        [Fact]
        public void SitesAreListedAndRestarted()
        {
            // Names come one per line in file order; carriage returns are dropped so line endings
            // don't matter.
            Assert.Equal("Default Web Site\nShop\n", Run("listSiteNames", machine).Replace("\r", ""));
            string info = Run("listSitesInfo", machine);
            Assert.Contains("count of sites is: 2", info);
            // Each row holds an index, site, protocol, binding information, a 0 or 1 flag and a
            // certificate column, NO_CERT_FOUND for the plain http binding.
            Assert.Contains("0\tDefault Web Site\thttp\t*:80:\t0\tNO_CERT_FOUND", info);
            Assert.Contains("Site not exists", Run("listBindings", machine, "Nowhere"));

            // Stopping the site in the file first proves that restartSite writes the started state
            // back.
            File.WriteAllText(folder.File("sites.xml"), Sites.Replace("\"Shop\" state=\"Started\"", "\"Shop\" state=\"Stopped\""));
            Assert.Contains("Site restarted Successfully", Run("restartSite", machine, "Shop"));
            Assert.Contains("name=\"Shop\" state=\"Started\"", folder.Read("sites.xml"));
        }

        [Fact]
        public void BindingsAreAddedReplacedAndUpdated()
        {
            // With -restart the status adds RESTARTED; the row then carries flag 1 and the given
            // store and thumbprint.
            Assert.Contains("KMPSTATUS:ADD_NEWBIND_SUCCESS_RESTARTED=*:443:shop.local_SITENAME=Shop", Run("addNewBinding", machine, "Shop", "My", thumbprint, "*:443:shop.local", "-restart", "sni"));
            Assert.Contains("0\tShop\thttps\t*:443:shop.local\t1\tMy\\" + thumbprint, Bindings());

            // Absent: added; present: removed and added again, now without SNI.
            Assert.Contains("KMPSTATUS:ADD_NEWBIND_SUCCESS=*:8443:_SITENAME=Shop", Run("addOrUpdateBinding", machine, "Shop", "0", "My", thumbprint, "*:8443:", "no"));
            Assert.Contains("KMPSTATUS:UPDATE_BIND_SUCCESS=*:443:shop.local_SITENAME=Shop", Run("addOrUpdateBinding", machine, "Shop", "0", "My", thumbprint, "*:443:shop.local", "no"));
            // The update moved the 443 binding to the end: order 443, 8443 becomes 8443 at index 0
            // and 443 at index 1, both flag 0.
            Assert.Matches("0\tShop\thttps\t\\*:8443:\t0.*\n1\tShop\thttps\t\\*:443:shop.local\t0", Bindings());

            // By index, then by -1 with the binding information.
            Assert.Contains("KMPSTATUS:UPDATE_BIND_SUCCESS=*:9443:_SITENAME=Shop", Run("updateBinding", machine, "Shop", "0", "My", thumbprint, "*:9443:", "no"));
            // With -1 the binding is found by its information; the trailing sni argument sets its
            // flag back to 1.
            Assert.Contains("KMPSTATUS:UPDATE_BIND_SUCCESS=*:443:shop.local_SITENAME=Shop", Run("updateBinding", machine, "Shop", "-1", "My", thumbprint, "*:443:shop.local", "no", "sni"));
            string bindings = Bindings();
            Assert.DoesNotContain("*:8443:", bindings);
            Assert.Contains("\t*:9443:\t0", bindings);
            Assert.Contains("\t*:443:shop.local\t1", bindings);
            // Information that matches no binding under -1 prints the exception instead of a
            // status.
            Assert.Contains("Binding failed:System.ArgumentOutOfRangeException", Run("updateBinding", machine, "Shop", "-1", "My", thumbprint, "*:1:", "no"));
        }

        [Fact]
        public void UnknownThumbprintPrintsItsMarkerAndChangesNothing()
        {
            string before = folder.Read("sites.xml");
            // The marker is followed by the unknown thumbprint, and the sites file must stay byte
            // for byte the same.
            Assert.Contains("NO_CERTIFICATE_WITH_SELECTED_THUMBPRINT:ABCDEF", Run("addNewBinding", machine, "Shop", "My", "ABCDEF", "*:443:", "no"));
            Assert.Equal(before, folder.Read("sites.xml"));
        }

        [Fact]
        public void ConnectionsAreOpenedRefusedUnderAnotherUserAndClosed()
        {
            // The same user may connect twice; another user on that server gets code 1219 and a
            // login error.
            Assert.Contains("Connection added", Run("createConnection", "\\\\srv1", "DOM\\alice", "pw"));
            Assert.Contains("Connection added", Run("createConnection", "\\\\srv1", "DOM\\alice", "pw"));
            string conflict = Run("createConnection", "\\\\srv1", "bob", "pw");
            Assert.Contains("ErroCode:1219", conflict);
            Assert.Contains("ErrorCode : Login Error", conflict);
            // One close removes the connection despite two adds, so a second close fails and the
            // other user can then connect.
            Assert.Contains("Connection Closed", Run("closeConnection", "\\\\srv1"));
            Assert.Contains("Failed to close connection", Run("closeConnection", "\\\\srv1"));
            Assert.Contains("Connection added", Run("createConnection", "\\\\srv1", "bob", "pw"));
        }

        [Fact]
        public void TooFewArgumentsPrintTheCommandsUsage()
        {
            // Each command given too few arguments prints its usage text instead of acting.
            Assert.Contains("Please mention {MachineName} {UserName} {Password}", Run("createConnection", "srv1"));
            Assert.Contains("Usage: addOrUpdateBinding <MachineName>", Run("addOrUpdateBinding", machine));
            Assert.Contains("Usage: updateNewBinding <MachineName>", Run("updateBinding", machine));
            Assert.Contains("Usage: restartSite <MachineName> <SiteName>", Run("restartSite", machine));
            Assert.Contains("Please mention {machineName}", Run("closeConnection"));
        }
    }
}
