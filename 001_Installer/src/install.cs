/*
 * Installs or reconfigures a Windows agent from the command line, driven by the KMPData.json file
 * beside the executable. With first argument setServerConfig, it validates one whitelisted
 * property, writes it into the JSON, mirrors linked values into the registry, and exits. Any other
 * first argument runs installation. Installation trims and parses the JSON into static fields,
 * then pings the AgentServlet by name and then by IP. It then registers the host with an install
 * key, encrypts and stores the returned token, installs and starts the service, and passes HTTP
 * header settings to a native library. The static fields are shared state, so ReadAndStoreJson
 * must run before any request is built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using KMPUtility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;

namespace Installer
{
    internal class install
    {
        /// <summary>
        /// Native entry point taking ANSI strings for the container and server identifiers and the
        /// configuration struct by value, returning a uint.
        /// </summary>
        [DllImport("C:\\Program Files (x86)\\WelreRel\\KMPAGENT\\meagent\\bin\\mehostinterface_x64.dll", EntryPoint = "SetAppServerHTTPConfigurations", CharSet = CharSet.Ansi)]
        public static extern uint SetAppServerHTTPConfigurations(
            [MarshalAs(UnmanagedType.LPStr)] string containeruuid,
            [MarshalAs(UnmanagedType.LPStr)] string serveruuid,
            MEA_INTERFACE_SERVER_HTTP_CONFIGURATIONS obj,
            bool activationStatus,
            [MarshalAs(UnmanagedType.LPStr)] string reservedParam,
            uint reservedflag);

        /// <summary>
        /// Sent as the version parameter of the registration request.
        /// </summary>
        private static string version = "3.0.1.0";
        private const string MEAgentDll = @"C:\Program Files (x86)\ManageEngine\KMPAGENT\meagent\bin\mehostinterface_x64.dll";

        /// <summary>
        /// Static state filled by ReadAndStoreJson and read by Main; if parsing stops early, the
        /// remaining fields keep their null or zero defaults and requests are built from those.
        /// </summary>
        private static string jsonData;
        private static string serverip;
        private static string servername;
        private static string username;
        private static string authtoken;
        private static string orgkey;
        private static int scheduleinterval;
        private static int serverport;
        private static string tlsversion;
        private static string loglevel;

        /// <summary>
        /// Whitelist for setServerConfig: keys are the lowercased command-line names, and values
        /// are the dotted paths walked by GetJsonValue and SetJsonValue. A name absent here, such
        /// as the org key or TLS version, is refused.
        /// </summary>
        private static readonly Dictionary<string, string> allowedProps = new Dictionary<string, string>
        {
            {"username", "meagent.configuration.UserName"},
            {"servername", "meagent.configuration.ServerName"},
            {"serverip", "meagent.configuration.ServerIP"},
            {"scheduleinterval", "meagent.configuration.ScheduleInterval"},
            {"serverport", "meagent.configuration.ServerPort"},
            {"loglevel", "meagent.configuration.LogLevel"}
        };

        /// <summary>
        /// Prints only the keys of allowedProps, so the usage text follows the whitelist.
        /// </summary>
        private static void ShowUsage()
        {
            Console.WriteLine("Usage: setServerConfig <propname> <propvalue>");
            Console.WriteLine("Allowed propnames:");
            foreach (var prop in allowedProps)
            {
                Console.WriteLine("  - " + prop.Key + " ");
            }
        }

        static void Main(string[] args)
        {
            // At least one argument is required.
            if (args.Length == 0)
            {
                Log.InfoLogMessage("Invalid usage or missing arguments.");
                ShowUsage();
                return;
            }
            // Compared after ToLower, so any casing selects the config path; it needs exactly the
            // command, a property name and a value, and never falls through to installation.
            if (args[0].ToLower() == "setserverconfig")
            {
            	Log.InfoLogMessage(":::::::::::::::::::Server Config Update called:::::::::::");
            	if (args.Length != 3)
                {
                    Log.InfoLogMessage("Invalid usage or missing arguments.");
                    ShowUsage();
                    return;
                }
                setServerConfig(args);
                return;

            }


            // Every other first argument runs installation; args[1] is read later as the install
            // key, so with a single argument the index error is caught by the outer handler and
            // only its message is printed.
            Log.LogMessage("Installation Started",false);
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Log.LogMessage("Base Directory is"+baseDirectory,false);
            string jsonFilePath = Path.Combine(baseDirectory, "KMPData.json");
            string jsonData = File.ReadAllText(jsonFilePath, Encoding.UTF8);
            Log.LogMessage("JSONPath is"+jsonFilePath,false);

            // Read and store the JSON
            string jsonText = File.ReadAllText(jsonFilePath);

            // Trim leading whitespace
            jsonText = jsonText.TrimStart();

            // Save the cleaned text
            File.WriteAllText(jsonFilePath, jsonText);
            // The file was rewritten without leading whitespace just above, so this parse and
            // later reads start at the first non-whitespace character.
            ReadAndStoreJson(jsonFilePath);
            Log.LogMessage("JSON Values Read",false);
            // Ping Test
            KMPWebRequest KWR = new KMPWebRequest();
            KMPWebRequest.HttpRequestMethod requestMethod = KMPWebRequest.HttpRequestMethod.POST;
            CookieContainer container = new CookieContainer();
            // One cookie container is reused by every request below, so cookies from the ping
            // carry into registration.
            string serverAPI = KWR.BuildApiUrl(servername, serverport, "https", "/servlet/AgentServlet");
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                { "RequestType", "PingTest" }
            };
            try
            {
                string response = KWR.CallRequest(serverAPI, requestMethod, parameters, null, null, container);
                // A reply passes only when it equals the exact marker after trimming; otherwise
                // the same request goes to the configured IP, and a second miss exits with code 0.
                if(!response.Trim().Equals("PING_SUCCESSS")){
                    Log.LogMessage("Ping Test Failed",false);
                    Log.LogMessage("Trying IP",false);
                    serverAPI = KWR.BuildApiUrl(serverip, serverport, "https", "/servlet/AgentServlet");
                    response = KWR.CallRequest(serverAPI, requestMethod, parameters, null, null, container);
                    if(!response.Trim().Equals("PING_SUCCESSS")){
                        Log.LogMessage("Failed with IP",false);
                        Environment.Exit(0);
                    }else{
                        // serverAPI already points at the IP here and stays the endpoint for
                        // registration.
                        servername = serverip;
                    }
                }

                Log.LogMessage("Ping Test Success",false);
                string hostname = Dns.GetHostName();
                string caname = RegistryHandler.getCAServerName();
                // Only an exact, case-sensitive reinstall after trimming requests ReinstallAgent;
                // any other word requests InstallAgent.
                string requestType = args[0] !=null && args[0].Trim().Equals("reinstall")? "ReinstallAgent": "InstallAgent";
                string orgkey_val = args[1];
                // An empty key skips registration and service setup, and the method ends without
                // output.
                if (!string.IsNullOrEmpty(orgkey_val))
                {
                    parameters["RequestType"] = requestType;
                    parameters.Add("agentname", hostname);
                    parameters.Add("os", "Windows");
                    parameters.Add("version", version);
                    parameters.Add("agentPath", AppDomain.CurrentDomain.BaseDirectory);
                    parameters.Add("scheduleInt", "60");
                    parameters.Add("installKey", orgkey_val);
                    parameters.Add("username", username);
                    parameters.Add("orgKey", orgkey);
                    parameters.Add("caName", caname);
                    response = KWR.CallRequest(serverAPI, requestMethod, parameters, null, null, container);
                    // The trimmed reply is checked against two plain-text answers; any other reply
                    // is parsed as JSON further down.
                    authtoken = response.Trim();
                    if (authtoken.Equals("invalid user or installkey"))
                    {
                        Log.LogMessage("Invalid Key",false);
                        Environment.Exit(0);
                    }else if(authtoken.Equals("ALREADY_AVAILABLE")){
                        // This is either a HardReset or Re-Install In Unknown state.. .Check whether the service is already running
                          Log.LogMessage("Already Available",false);
                        // An older service named KMP_Agent, if present, is stopped and then
                        // deleted before the current service name is checked.
                        string service_status = ServiceInstaller.isServiceAvailable("KMP_Agent");
                        if("SERVICE_AVAILABLE".Equals(service_status)){
                            // This is a case where in Migration is failed to run in post job step, but agent registered and removed the old agenet properly.
                            Log.LogMessage("Stopping Old Agent..",forceinfo:true);
                             ServiceInstaller.StopService("KMP_Agent");
                            // Stopping the old agent.,
                            Log.LogMessage("Deleting Old Agent..",forceinfo:true);
                            ServiceInstaller.DeleteWindowsService("KMP_Agent");
                            Log.LogMessage(" Old Agent Service Deleted Successfully..",forceinfo:true);

                        }
                        // If the current service already exists, the process exits with code 0
                        // without touching the stored token.
                        string service_status2 = ServiceInstaller.isServiceAvailable("KEYMANAGERPLUSAGENT");
                        if("SERVICE_AVAILABLE".Equals(service_status2)){
                            // Service Is avail and agent has register int servlet.
                            Log.LogMessage("Service Already Available and Agetn Already availalble in DB, HEnce Exiting...",forceinfo:true);
                            Environment.Exit(0);
                            // No need to do any thing here... Agent Install Already done. Going to exit the installation from here.
                        }else{
                            //Now that Agent registerd, but Service didn't install. 
                            // So, Going to Re-install the agent and service and going to read the authotoken freshly
                            Log.LogMessage("KEYMANAGERPLUSAGENT service not yet installed in this machine, But agen already available in DB. Reinstalling the Agent and rotaing the Key",forceinfo:true);
                            // Resending the same payload as ReinstallAgent replaces response, so
                            // the JSON parse below reads the fresh reply instead of
                            // ALREADY_AVAILABLE.
                            parameters["RequestType"] = "ReinstallAgent";
                            response = KWR.CallRequest(serverAPI, requestMethod, parameters, null, null, container);
                            authtoken = response.Trim();
                            
                        }
                    }
                    // The reply must be JSON carrying authToken and meauthtoken; a plain-text
                    // reply throws here and ends in the catch block before any service is
                    // installed.
                    dynamic responseData = JsonConvert.DeserializeObject(response);
                    authtoken = responseData.authToken;
                    string meauthtoken = responseData.meauthtoken;
                    // A new random key is made for each install; Unicode encoding is UTF-16, so
                    // each character of the key becomes two bytes passed to Encryptandstore.
                    string unq_key = SecurityUtil.GetUniqueKey(16);
                    byte[] key_data = System.Text.Encoding.Unicode.GetBytes(unq_key);
                    string result = SecurityUtil.Encryptandstore(authtoken, key_data);
                    // Any result other than Success goes unlogged and installation carries on.
                    if (result.Equals("Success"))
                    {
                        Log.LogMessage("Value Added to File",false);
                    }
                    StringBuilder errorDetails = new StringBuilder();
                    Log.LogMessage("Going to start Service",false);
                    Log.LogMessage("Starting service from "+baseDirectory,false);
	                // The executable path is built by plain concatenation, which relies on
	                // BaseDirectory ending with a path separator.
	                ServiceInstaller.InstallAndStart("KEYMANAGERPLUSAGENT", "KeyManagerPlus Agent", baseDirectory + "ONPREMKMPAGENT.exe", errorDetails, null);
	                RegistryHandler.AddValueToRegistry("INSTALLSTATUS","SUCCESS");

                    // Only the header JSON carries agent data: the meauthtoken from the reply and
                    // this machine's host name, applied by the native call for the fixed container
                    // and server identifiers with activation set true.
                    MEA_INTERFACE_SERVER_HTTP_CONFIGURATIONS httpConfig = new MEA_INTERFACE_SERVER_HTTP_CONFIGURATIONS
                    {
                        shc_configID = null,
                        shc_headerParamJson = null,
                        shc_queryParamJson = "-1",
                        shc_override_server_certificate_validation = false
                    };
                     httpConfig.shc_headerParamJson = "{\"MEAgent_Authtoken\":\"" + meauthtoken + "\",\"agentName\":\"" + hostname + "\"}";
                     SetAppServerHTTPConfigurations("CTR-02-KMPOP1", "SVR-02-KMPOP1", httpConfig, true, "", 0);
                     Console.WriteLine("Installed Successfully");
                }

            }
            catch (Exception ex)
            {
                // Failures in the requests, parsing, encryption or service steps land here; only
                // the message is printed and the process ends normally.
                Console.WriteLine($"Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Dynamic access converts ScheduleInterval and ServerPort to int, so a missing or
        /// non-numeric value throws. The later assignments are then skipped and only a console
        /// message is written.
        /// </summary>
        private static void ReadAndStoreJson(string filePath)
        {
            try
            {
                // Read the JSON file
                jsonData = File.ReadAllText(filePath);

                // Parse JSON using Json.NET
                dynamic jsonObject = JsonConvert.DeserializeObject(jsonData);
                dynamic meconfig = jsonObject.meagent.configuration;

                // Store username and password
                username = meconfig.UserName;
                orgkey = meconfig.OrgAgentKey;
                servername = meconfig.ServerName;
                scheduleinterval = meconfig.ScheduleInterval;
                tlsversion = meconfig.TLSversion;
                serverport = meconfig.ServerPort;
                loglevel = meconfig.LogLevel;
                serverip = meconfig.ServerIP;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error reading or parsing JSON: {ex.Message}");
            }
        }

        /// <summary>
        /// Pulls a string value with a non-greedy regex: for {"a":"b"} and key a it returns b. It
        /// needs the exact spelling with no space after the colon, stops at the next double quote,
        /// and returns null when nothing matches.
        /// </summary>
        private static string ExtractValue(string jsonString, string key)
        {
            Match match = Regex.Match(jsonString, "\"" + key + "\":\"(.*?)\"");
            return match.Success ? match.Groups[1].Value : null;
        }

        /// <summary>
        /// Walks the dotted path one property at a time and returns the token's text, or an empty
        /// string as soon as a segment is missing; for example, ServerPort holding 443 yields
        /// "443".
        /// </summary>
        private static string GetJsonValue(JObject root, string path)
{
    var parts = path.Split('.');
    JToken token = root;
    foreach (var part in parts)
    {
        token = token[part];
        if (token == null) return ""; // property not found
    }
    return token.ToString();
}

/// <summary>
/// Applies one whitelisted change: validate the name, read the file, check the value, set it,
/// mirror linked fields, then write the whole tree back indented. Validation failures return
/// without writing; only success or a missing path reaches the Environment.Exit(0) at the end.
/// </summary>
private static void setServerConfig(string[] args)
        {
            // args: ["setServerConfig", "prop", "value"]
            string propName = args[1].ToLower();
            string propValue = args[2];

            if (!allowedProps.ContainsKey(propName))
            {
            	
                Log.InfoLogMessage("Attempt to change restricted or unknown property: " + propName);
                Console.WriteLine($"Error: Property '{propName}' cannot be changed.");
                ShowUsage();
                return;
            }

            // The config file beside the program, the one that install reads.
            string configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "KMPData.json");
            if (!File.Exists(configFile))
            {
                Log.InfoLogMessage("Error: kmpdata.json file not found.");
                Console.WriteLine("Error: kmpdata.json file not found.");
                return;
            }

            string fullPropPath = allowedProps[propName];  // e.g. "meagent.configuration.ScheduleInterval"

            // Read JSON
            string jsonContent = File.ReadAllText(configFile);
            JObject root = JObject.Parse(jsonContent);
	     // The old value is captured before the change so the log line can show both.
	     string existing = GetJsonValue(root, fullPropPath);

	    // Special validations
	    if (propName == "serverip" && !IsValidIp(propValue))
	    {
	        Log.InfoLogMessage("Error: Invalid IP address '" + propValue + "' for serverip.");
	        Console.WriteLine($"Error: Invalid IP address '{propValue}' for serverip.");
	        return;
	    }

	    if (propName == "scheduleinterval" && !IsValidScheduleInterval(propValue))
	    {
	        Log.InfoLogMessage("Error: scheduleinterval must be at least 10.");
	        Console.WriteLine("Error: scheduleinterval must be at least 10.");
	        return;
	    }

	    // Any int passes, including zero or negatives; no port range is checked.
	    if (propName == "serverport" && !int.TryParse(propValue, out _))
	    {
	        Log.InfoLogMessage("Error: serverport must be a number.");
	        Console.WriteLine("Error: serverport must be a number.");
	        return;
	    }

	    if (propName == "loglevel" && !IsValidLogLevel(propValue))
	    {
	        Log.InfoLogMessage("Error: loglevel must be either 0 or 1.");
	        Console.WriteLine("Error: loglevel must be either 0 or 1.");
	        return;
	    }

	    // Save change
	    if (SetJsonValue(root, fullPropPath, propValue))
	    {
	        // Linked fields are synced into the same root before the single file write, so both
	        // JSON edits are saved together; the registry is updated during the sync, before the
	        // file is written.
	        Log.InfoLogMessage("Updated property: " + fullPropPath + 
	                           " changed from '" + existing + "' to '" + propValue + "'");

	        SyncLinkedProperties(root, fullPropPath, propValue);
	        File.WriteAllText(configFile, root.ToString(Formatting.Indented));
	        Console.WriteLine("Configuration updated successfully.");
	    }
	    else
	    {
	        Log.InfoLogMessage("Error: Property path not found in JSON: " + fullPropPath);
	        Console.WriteLine("Error: Property path invalid or not found in JSON.");
	    }
	    Environment.Exit(0);

}

        
       /// <summary>
       /// Returns false if any level or the final property is absent, so it never creates keys. The
       /// new value keeps the old JSON type when it parses: an integer ServerPort of 443 given 8443
       /// becomes the integer 8443, while text that fails to parse is stored as a string.
       /// </summary>
       private static bool SetJsonValue(JObject root, string path, string value)
        {
            string[] parts = path.Split('.');
            JToken token = root;
            for (int i = 0; i < parts.Length - 1; i++)
            {
                // Navigate deeper into JSON objects
                if (token[parts[i]] == null) return false;
                token = token[parts[i]];
            }
            string lastPart = parts[parts.Length - 1];
            if (token[lastPart] == null) return false;
            // Convert value type if needed (basic handling)
            JToken existing = token[lastPart];
            if (existing.Type == JTokenType.Integer && int.TryParse(value, out int intVal))
            {
                token[lastPart] = intVal;
            }
            else if (existing.Type == JTokenType.Float && double.TryParse(value, out double dblVal))
            {
                token[lastPart] = dblVal;
            }
            else if (existing.Type == JTokenType.Boolean && bool.TryParse(value, out bool boolVal))
            {
                token[lastPart] = boolVal;
            }
            else
            {
                // Default to string
                token[lastPart] = value;
            }

            return true;
        }
        
	/// <summary>
	/// Mirrors a new server name, IP or port into meagent.application_server_register.serverinfo
	/// and the agent registry, and maps a log level to a registry level. Other properties, such as
	/// UserName and ScheduleInterval, match no case and change only the JSON. The serverinfo object
	/// must already exist, because each indexer step needs the level above it.
	/// </summary>
	private static void SyncLinkedProperties(JObject root, string changedProp, string newValue)
        {	
       	switch (changedProp)
       	{
	    case "meagent.configuration.ServerName":
		root["meagent"]["application_server_register"]["serverinfo"]["servername"] = newValue;
	    	Log.InfoLogMessage("Synced: application_server_register.serverinfo.servername = " + newValue);
	    	Log.InfoLogMessage("Setting Registry value:");
	        RegistryHandler.AddValueToMEAgentRegistry("DCServerName",newValue);
	        break;

	    case "meagent.configuration.ServerIP":
		root["meagent"]["application_server_register"]["serverinfo"]["serveripaddress"] = newValue;
	    	Log.InfoLogMessage("Synced: application_server_register.serverinfo.serveripaddress = " + newValue);
	    	 RegistryHandler.AddValueToMEAgentRegistry("DCServerIPAddress",newValue);
	        break;

	    case "meagent.configuration.ServerPort":
		// newValue is a string, so serversecureport is written as a JSON string even when
		// ServerPort itself stays an integer.
		root["meagent"]["application_server_register"]["serverinfo"]["serversecureport"] = newValue;
	    	Log.InfoLogMessage("Synced: application_server_register.serverinfo.serversecureport = " + newValue);
	    	RegistryHandler.AddValueToMEAgentRegistry("DCServerSecurePort",newValue);
	        break;
	   case "meagent.configuration.LogLevel":
	   	// debug logs are logged as access or trace logs.. so set it for both
	   	RegistryHandler.SetMEAgentLogLevelInRegistry(newValue == "1" ? 3: 2);
	   	break;
     	}
}

	/// <summary>
	/// IPAddress.TryParse accepts both IPv4 and IPv6 text.
	/// </summary>
	private static bool IsValidIp(string ipAddress)
	{
	    return IPAddress.TryParse(ipAddress, out _);
	}

	/// <summary>
	/// For example, 9 or abc fails, while 10 and above pass; there is no upper bound.
	/// </summary>
	private static bool IsValidScheduleInterval(string value)
	{
	    return int.TryParse(value, out int sec) && sec >= 10;
	}

	private static bool IsValidLogLevel(string value)
	{
	    // Only the exact strings 0 and 1 pass, so values with spaces or other digits are refused.
	    return value == "0" || value == "1";
	}

    }
}
