using System;
using System.Collections.Generic;
using AgentLibrary.ApplicationData;
using Newtonsoft.Json.Linq;

namespace AgentLibrary.utils
{
    /// <summary>The agent's requests to the server's AgentServlet.</summary>
    public static class ServerUtils
    {
        private const string Servlet = "/servlet/AgentServlet";

        /// <summary>
        /// Registers the agent. Returns the token, or the server's reply when it holds none (such
        /// as ALREADY_AVAILABLE or AUTHENTICATION_FAILED), or null when the server was not reached.
        /// </summary>
        public static string getAuthtoken(string installationRequestParameter)
        {
            try
            {
                string response = RequestCallManager.GetRequest(ServerData.BaseUri + Servlet, installationRequestParameter).Trim();
                if (response.StartsWith("{"))
                {
                    return (string)JObject.Parse(response)["authToken"];
                }
                LogUtil.Log(LogUtil.LOGLEVELINFO, "Registration answered: " + response);
                return response;
            }
            catch (Exception ex)
            {
                LogUtil.Log(LogUtil.LOGLEVELINFO, "Registration request failed: " + ex.Message);
                return null;
            }
        }

        public static bool AuthenticateAgent(string authtoken)
        {
            return "AUTHENTICATION_SUCCESS".Equals(Call("AuthenticateAgent", authtoken));
        }

        /// <summary>Adds each account; false when any add fails.</summary>
        public static bool AddAccounts(List<string> accounts, string authtoken)
        {
            bool allAdded = true;
            foreach (string account in accounts)
            {
                if (!"SUCCESS".Equals(Call("AddUserAccount", authtoken, "accountName=" + Uri.EscapeDataString(account))))
                {
                    LogUtil.Log(LogUtil.LOGLEVELINFO, "Adding the account " + account + " failed.");
                    allAdded = false;
                }
            }
            return allAdded;
        }

        public static bool UpdateuserAddTime(string authtoken)
        {
            return "SUCCESS".Equals(Call("UpdateUserAddTime", authtoken));
        }

        /// <summary>The queued jobs, one a line, or null when the request failed.</summary>
        public static string FetchJobString(string authtoken)
        {
            return Call("FetchJob", authtoken);
        }

        /// <summary>Sends one request with the token; the trimmed reply, or null on failure.</summary>
        internal static string Call(string requestType, string authtoken, string parameters = null)
        {
            try
            {
                string query = "RequestType=" + requestType + "&authtoken=" + Uri.EscapeDataString(authtoken ?? "") + (parameters == null ? "" : "&" + parameters);
                return RequestCallManager.GetRequest(ServerData.BaseUri + Servlet, query).Trim();
            }
            catch (Exception ex)
            {
                LogUtil.Log(LogUtil.LOGLEVELINFO, requestType + " request failed: " + ex.Message);
                return null;
            }
        }
    }
}
