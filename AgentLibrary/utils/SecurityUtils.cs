/*
 * Checks the Authenticode signatures of the agent's files in AppData.InstallationFolder.
 * VerifyAllAgentFileSignature checks the files in AgentFiles order and stops at the first failure,
 * whose message it passes on. VerifyServiceAgentFileSignature checks only the service executable
 * and returns the signer's subject. Each check passes three tests in turn: the file exists, a
 * signer certificate can be read from it, and that certificate chains to a trusted root. Each
 * failure is logged at INFO.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using AgentLibrary.ApplicationData;

namespace AgentLibrary.utils
{
    /// <summary>Authenticode checks of the agent's files in the installation folder.</summary>
    public static class SecurityUtils
    {
        /// <summary>
        /// The order decides which file is reported when several of them fail.
        /// </summary>
        private static readonly string[] AgentFiles = { "AgentInstaller.exe", ServiceData.ExeName, "AgentLibrary.dll" };

        public static bool VerifyAllAgentFileSignature(out string errorMessage)
        {
            foreach (string file in AgentFiles)
            {
                string subject;
                if (!VerifyFileSignature(Path.Combine(AppData.InstallationFolder, file), out subject, out errorMessage))
                {
                    return false;
                }
            }
            // An out parameter must be assigned on every path, so success hands back null.
            errorMessage = null;
            return true;
        }

        public static bool VerifyServiceAgentFileSignature(out string signsubject)
        {
            string errorMessage;
            // The message is discarded, and a failed check leaves signsubject null.
            return VerifyFileSignature(Path.Combine(AppData.InstallationFolder, ServiceData.ExeName), out signsubject, out errorMessage);
        }

        /// <summary>
        /// True when the file carries an Authenticode signature whose certificate chains to a
        /// trusted root.
        /// </summary>
        private static bool VerifyFileSignature(string path, out string subject, out string errorMessage)
        {
            subject = null;
            string name = Path.GetFileName(path);
            if (!File.Exists(path))
            {
                errorMessage = name + " is missing in the installation directory.";
                LogUtil.Log(LogUtil.LOGLEVELINFO, errorMessage);
                return false;
            }
            try
            {
                // A file without a signature makes this throw, and the catch reports it as
                // unsigned.
                var certificate = new X509Certificate2(X509Certificate.CreateFromSignedFile(path));
                using (var chain = new X509Chain())
                {
                    // Revocation is not checked, so the check works offline and still accepts a
                    // revoked certificate.
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                    // Build fails for an untrusted root or an expired certificate, among other
                    // causes.
                    if (!chain.Build(certificate))
                    {
                        errorMessage = "The signature of " + name + " is not trusted.";
                        LogUtil.Log(LogUtil.LOGLEVELINFO, errorMessage);
                        return false;
                    }
                }
                // Subject is the distinguished name, as in "CN=..., O=...".
                subject = certificate.Subject;
                errorMessage = null;
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = name + " is not signed or its signature is invalid.";
                LogUtil.Log(LogUtil.LOGLEVELINFO, errorMessage + " " + ex.Message);
                return false;
            }
        }
    }
}
