/*
 * Builds service URLs and sends one HTTP request per call through HttpWebRequest, returning the
 * whole response body as text. CallRequest escapes the parameters into one query string. For GET
 * that string goes after the URL, and for POST it becomes the request body. The caller's headers
 * and cookie container are applied before the reply is read. Every exception, from a refused
 * connection to an error status, is logged at INFO and turned into an empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace KMPUtility
{
    /// <summary>
    /// Sends form parameters to the server over HttpWebRequest and returns the response body.
    /// A failed call is logged and gives an empty body.
    /// </summary>
    public class KMPWebRequest
    {
        public enum HttpRequestMethod
        {
            GET,
            POST
        }

        public string BuildApiUrl(string host, int port, string scheme, string path)
        {
            return new UriBuilder(scheme, host, port, path).Uri.ToString();
        }

        public string CallRequest(string url, HttpRequestMethod method, Dictionary<string, string> parameters, Dictionary<string, string> headers, string contentType, CookieContainer container)
        {
            // This sets the protocol for the whole process, so every later HttpWebRequest in it
            // also uses TLS 1.2 only.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // Keys and values are both escaped, and a null value becomes empty: {a: "x y", b:
            // null} gives a=x%20y&b=. Null parameters give an empty query.
            string query = parameters == null ? "" : string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
            if (method == HttpRequestMethod.GET && query.Length > 0)
            {
                // A URL that already carries a query gets the parameters after an &.
                url += (url.Contains("?") ? "&" : "?") + query;
            }
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method.ToString();
                request.CookieContainer = container;
                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        request.Headers[header.Key] = header.Value;
                    }
                }
                if (method == HttpRequestMethod.POST)
                {
                    // For POST the URL is left alone and the same query string is sent as the
                    // body.
                    byte[] body = Encoding.UTF8.GetBytes(query);
                    request.ContentType = contentType ?? "application/x-www-form-urlencoded";
                    request.ContentLength = body.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }
                // GetResponse throws WebException on error statuses such as 404, so those also end
                // in the catch below.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Log.LogMessage("Request to " + url + " failed: " + ex.Message, true);
                return "";
            }
        }
    }
}
