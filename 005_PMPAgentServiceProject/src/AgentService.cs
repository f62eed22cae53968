/*
 * Runs as a Windows service that loads agent configuration, checks the agent file's signature,
 * reads an auth token from the registry and authenticates it with the server, then reports the
 * machine's local user accounts before starting a repeating timer. Each timer tick checks the
 * signature again, fetches a job string with the stored token, sets the next interval and passes
 * the job to WindowsUtils. The token field is set in OnStart and read by every tick. The timer is
 * first enabled only at the end of OnStart's success path, so no tick runs after a failed start. A
 * FREEZEAGENT job makes the next interval the given number of minutes instead of the schedule.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using AgentLibrary;
using AgentLibrary.ApplicationData;
using AgentLibrary.utils;

namespace PMPAgentServiceProject
{
    public class AgentService : ServiceBase
    {
        /// <summary>
        /// Single timer whose Elapsed handler is attached once in OnStart; its interval is
        /// rewritten on every tick.
        /// </summary>
        private System.Timers.Timer timer = new System.Timers.Timer();
        /// <summary>
        /// Trimmed registry token, set in OnStart before the timer starts and passed to every
        /// server call a tick makes.
        /// </summary>
        private String authtoken;
        private System.ComponentModel.IContainer components;
        public AgentService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            RegistryUtils.GetInstallationPathinRegistry();
            LogUtil.Log(LogUtil.LOGLEVELINFO, "Service started at " + DateTime.Now + ".");

            // The conf file is optional; when it is absent nothing is loaded here, and the
            // interval comes from AgentDetails as it stands or the 60-second default.
            if (File.Exists(AppData.AgentConfFilePath))
                AgentUtil.LoadAgentConf();

            KeyValuePair<bool,string> resp = RegistryUtils.GetAuthtokenFromRegistry();
            String signsubject;
            // Each failure branch below logs, calls OnStop and returns before the timer is
            // enabled, so the service does no further work.
            if (!SecurityUtils.VerifyServiceAgentFileSignature(out signsubject))
            {
                LogUtil.Log(LogUtil.LOGLEVELINFO, "Exited while validating signature");
                OnStop();
                return;
            }

            // Key reports whether the registry lookup succeeded; Value is the token, which is
            // still checked for empty below.
            if (!resp.Key)
            {
                LogUtil.Log(LogUtil.LOGLEVELINFO, "Exited while fetching authtoken.");
                OnStop();
                return;
            }
            else
            {
                authtoken = resp.Value;
                if (!string.IsNullOrEmpty(authtoken))
                {
                    authtoken = authtoken.Trim();
                    LogUtil.Log(LogUtil.LOGLEVELINFO, "Authtoken fetched successfully from registry.");
                  if (ServerUtils.AuthenticateAgent(authtoken))
                    {
                        LogUtil.Log(LogUtil.LOGLEVELINFO,"Agent Authenticated.");
                        LogUtil.Log(LogUtil.LOGLEVELINFO, "Calling ADD_USER_ACCOUNT.");

                        List<string> accounts = WindowsUtils.GetUserAccountsofLocalMachine();
                        // An empty list skips both AddAccounts and UpdateuserAddTime; a failure of
                        // either is only logged and startup continues.
                        if (accounts.Count == 0)
                        {
                            LogUtil.Log(LogUtil.LOGLEVELINFO, "NO accounts found for the given criteria.");
                        }
                        else
                        {
                            if (!ServerUtils.AddAccounts(accounts, authtoken))
                            {
                                LogUtil.Log(LogUtil.LOGLEVELINFO, "Some accounts failed to add into the resource.");
                            }
                            if (!ServerUtils.UpdateuserAddTime(authtoken))
                            {
                                LogUtil.Log(LogUtil.LOGLEVELINFO, "UpdateUserAddTime Request failed.");
                            }
                        }
                        LogUtil.Log(LogUtil.LOGLEVELINFO, "ADD_USER_ACCOUNT finished.");
                        LogUtil.Log(LogUtil.LOGLEVELINFO, "Going to start the Fetch Job.");
                    }
                  else
                    {
                        LogUtil.Log(LogUtil.LOGLEVELINFO,"Agent Authentication failed.");
                        OnStop();
                        return;
                    }  
                }
                else
                {
                    LogUtil.Log(LogUtil.LOGLEVELINFO, "Exited while checking authtoken for null.");
                    OnStop();
                    return;
                }
            }

            timer.Elapsed += new ElapsedEventHandler(OnElapsedTime);

            // The first interval comes from the configured schedule. A FREEZEAGENT pause can only
            // change later intervals.
            timer.Interval = ScheduleIntervalMilliseconds();
            timer.Enabled = true;
        }

        /// <summary>
        /// Only writes a log line; OnStart's failure paths call it to record the stop message
        /// before returning.
        /// </summary>
        protected override void OnStop()
        {
            LogUtil.Log(LogUtil.LOGLEVELINFO, "Service stopped at " + DateTime.Now);
        }

        private void OnElapsedTime(object source, ElapsedEventArgs e)
        {
            LogUtil.Log(LogUtil.LOGLEVELDEBUG, "Fetchjob started at " + DateTime.Now);
            String signsubject;
            if (!SecurityUtils.VerifyServiceAgentFileSignature(out signsubject))
            {
                LogUtil.Log(LogUtil.LOGLEVELINFO, "Fetchjob failed while validating signature");
                return;
            }

            // The job is fetched before the timer is paused, so this round trip is not counted in
            // the next interval.
            string jobstr = ServerUtils.FetchJobString(authtoken);

            double milliseconds = ScheduleIntervalMilliseconds();

            // The timer stays paused while the next interval is decided and restarts before the
            // job is processed. The next tick is therefore counted from here, not from when the
            // job finishes.
            timer.Stop();
            timer.Enabled = false;

            if (!string.IsNullOrEmpty(jobstr) && jobstr.Trim().StartsWith("FREEZEAGENT"))
            {
                // Example: "FREEZEAGENT#___#x#___#30" splits into three parts; parts[1] is not
                // read, and parts[2] "30" gives 30 * 60 * 1000 = 1800000 ms. The exact match below
                // rejects a first part such as "FREEZEAGENTX", which passes StartsWith.
                string[] parts = jobstr.Split(new string[] {"#___#"}, System.StringSplitOptions.None);
                if (parts.Length >= 3)
                {
                    string command = parts[0].Trim();
                    if (command.Equals("FREEZEAGENT"))
                    {
                        string timestr = parts[2].Trim();
                        LogUtil.Log(LogUtil.LOGLEVELINFO, "Agent Halted for " + timestr + " minutes");
                        // An unparseable minute value, or zero or less, keeps the schedule
                        // interval, so the timer is still re-enabled below.
                        try
                        {
                            double pause = double.Parse(timestr) * 60 * 1000;
                            milliseconds = pause > 0 ? pause : throw new FormatException();
                        }
                        catch
                        {
                            LogUtil.Log(LogUtil.LOGLEVELINFO, "Invalid halt time " + timestr + ". The schedule interval is kept.");
                        }
                    }
                }
            }

            timer.Interval = milliseconds;
            timer.Enabled = true;
            timer.Start();

            // Any non-empty job string, a FREEZEAGENT one included, is still handed to
            // ProcessJobString after rescheduling.
            if (!string.IsNullOrEmpty(jobstr))
            {
                WindowsUtils.ProcessJobString(jobstr, authtoken);
            }

            LogUtil.Log(LogUtil.LOGLEVELDEBUG, "Fetchjob completed at " + DateTime.Now);
        }

        /// <summary>
        /// The timer's interval: ScheduleInterval is read as seconds, so "30" gives 30000. A value
        /// that does not parse, or is zero or less (the timer refuses it), gives the 60-second
        /// default.
        /// </summary>
        private static double ScheduleIntervalMilliseconds()
        {
            double milliseconds = 60000;
            if (AgentDetails.ScheduleInterval != null)
            {
                try
                {
                    double interval = double.Parse(AgentDetails.ScheduleInterval) * 1000;
                    milliseconds = interval > 0 ? interval : throw new FormatException();
                }
                catch
                {
                    LogUtil.Log(LogUtil.LOGLEVELINFO,
                        "Invalid ScheduleInterval in the Agent.conf. The value is set to default(60 seconds).\n");
                }
            }
            return milliseconds;
        }

        /// <summary>
        /// Releases the container created in InitializeComponent before the base service cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Called from the constructor; it creates the container that Dispose releases and sets the
        /// name the service reports to the service control manager.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "TestService";
        }
    }
}
