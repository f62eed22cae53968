/*
 * Sends a GET request and returns the body as text. The timeout and certificate handling come from
 * the static AgentDetails, so agent.conf has to be loaded first for its values to apply.
 */
using System.IO;
using System.Net;
using AgentLibrary.ApplicationData;

namespace AgentLibrary.utils
{
    public static class RequestCallManager
    {
        /// <summary>
        /// GETs uri with the query string parameters and returns the body; failures throw. With
        /// AgentDetails.TrustedCertificate "no" the server's certificate is accepted untrusted.
        /// </summary>
        public static string GetRequest(string uri, string parameters)
        {
            // This protocol setting holds for the whole process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // The parameters are appended as given, so the caller must escape them.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.IsNullOrEmpty(parameters) ? uri : uri + "?" + parameters);
            request.Method = "GET";
            int timeout;
            if (int.TryParse(AgentDetails.ListenerTimeout, out timeout) && timeout > 0)
            {
                // ListenerTimeout is in seconds: 60 becomes 60000 ms. A non-numeric value or one
                // of 0 or less keeps HttpWebRequest's default of 100 seconds.
                request.Timeout = timeout * 1000;
            }
            // The comparison is exact and case-sensitive, so "No" keeps normal validation.
            if ("no".Equals(AgentDetails.TrustedCertificate))
            {
                request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            }
            // Error statuses throw WebException here, and the callers handle it.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
