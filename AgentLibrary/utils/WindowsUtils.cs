/*
 * Lists the local user accounts and runs the jobs that the server sends.
 * GetUserAccountsofLocalMachine makes one NetUserEnum call, reads the returned USER_INFO_1
 * records, filters them by the AgentDetails settings and frees the native buffer. ProcessJobString
 * parses the job text and carries out password resets through NetUserSetInfo. ReportJobResult
 * sends each job's outcome back through ServerUtils.Call. Both public methods read AgentDetails,
 * so agent.conf should be loaded before they run.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using AgentLibrary.ApplicationData;

namespace AgentLibrary.utils
{
    /// <summary>Local accounts (netapi32) and the jobs the server hands the agent.</summary>
    public static class WindowsUtils
    {
        /// <summary>
        /// This filter lists ordinary user accounts only, leaving out trust and machine accounts.
        /// </summary>
        private const int FILTER_NORMAL_ACCOUNT = 2;
        /// <summary>
        /// -1 lets the system allocate a buffer large enough for every entry.
        /// </summary>
        private const int MAX_PREFERRED_LENGTH = -1;
        /// <summary>
        /// This is the bit in usri1_flags that marks a disabled account.
        /// </summary>
        private const int UF_ACCOUNTDISABLE = 0x2;
        private const string JobSeparator = "#___#";

        /// <summary>
        /// The field order must match the native USER_INFO_1 record, or PtrToStructure reads the
        /// wrong fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct USER_INFO_1
        {
            public string usri1_name;
            public string usri1_password;
            public int usri1_password_age;
            public int usri1_priv;
            public string usri1_home_dir;
            public string usri1_comment;
            public int usri1_flags;
            public string usri1_script_path;
        }

        /// <summary>
        /// Level 1003 carries only the new password.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct USER_INFO_1003
        {
            public string usri1003_password;
        }

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetUserEnum(string servername, int level, int filter, out IntPtr bufptr, int prefmaxlen, out int entriesread, out int totalentries, ref int resumeHandle);

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetUserSetInfo(string servername, string username, int level, ref USER_INFO_1003 buf, out int parmErr);

        /// <summary>
        /// The buffer that NetUserEnum fills belongs to the system and must be released here.
        /// </summary>
        [DllImport("netapi32.dll")]
        private static extern int NetApiBufferFree(IntPtr buffer);

        /// <summary>
        /// The local accounts: disabled ones only when AgentDetails.FetchDisabledAccount is set,
        /// and only those matching AgentDetails.AccountFilter where it is set.
        /// </summary>
        public static List<string> GetUserAccountsofLocalMachine()
        {
            var accounts = new List<string>();
            IntPtr buffer;
            int entriesRead, totalEntries, resume = 0;
            // A null server means the local machine, and level 1 matches USER_INFO_1.
            int status = NetUserEnum(null, 1, FILTER_NORMAL_ACCOUNT, out buffer, MAX_PREFERRED_LENGTH, out entriesRead, out totalEntries, ref resume);
            if (status != 0)
            {
                LogUtil.Log(LogUtil.LOGLEVELINFO, "Listing the local accounts failed with " + status + ".");
                return accounts;
            }
            try
            {
                // The records lie back to back, so record i starts at i times the size of one
                // record.
                int size = Marshal.SizeOf(typeof(USER_INFO_1));
                for (int i = 0; i < entriesRead; i++)
                {
                    // On 64-bit USER_INFO_1 takes 56 bytes, so i = 2 reads from buffer + 112.
                    // PtrToStructure copies the strings, and the names stay valid after the buffer
                    // is freed.
                    var user = (USER_INFO_1)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + i * size), typeof(USER_INFO_1));
                    if ((user.usri1_flags & UF_ACCOUNTDISABLE) != 0 && !AgentDetails.FetchDisabledAccount) continue;
                    // IsMatch is unanchored and case-sensitive, so the filter adm also keeps
                    // sysadmin. An invalid pattern throws out of this method after the finally has
                    // freed the buffer.
                    if (!string.IsNullOrEmpty(AgentDetails.AccountFilter) && !Regex.IsMatch(user.usri1_name, AgentDetails.AccountFilter)) continue;
                    accounts.Add(user.usri1_name);
                }
            }
            finally
            {
                NetApiBufferFree(buffer);
            }
            LogUtil.Log(LogUtil.LOGLEVELDEBUG, accounts.Count + " local accounts found.");
            return accounts;
        }

        /// <summary>
        /// One job a line, fields split by #___#. FREEZEAGENT is the service's own; a password
        /// reset (PASSWORDRESET, job id, account, new password) sets the account's password; any
        /// other job is reported failed. Each job's result goes to the server.
        /// </summary>
        public static void ProcessJobString(string jobs, string authtoken)
        {
            foreach (string line in jobs.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // A line PASSWORDRESET#___#17#___#svc1#___#x splits into the type, the job id 17,
                // the account svc1 and the password x. Trim first removes the '\r' of CRLF text.
                string[] fields = line.Trim().Split(new[] { JobSeparator }, StringSplitOptions.None);
                // Split always returns at least one element, so fields[0] exists even for a line
                // without separators.
                string jobType = fields[0].Trim();
                // FREEZEAGENT lines and lines with a blank type are skipped without any report to
                // the server.
                if (jobType.Length == 0 || jobType == "FREEZEAGENT") continue;
                // A line without an id reports its result with an empty job id.
                string jobId = fields.Length > 1 ? fields[1].Trim() : "";
                // A PASSWORDRESET with fewer than four fields falls through and is reported as
                // Unknown job PASSWORDRESET.
                if (jobType == "PASSWORDRESET" && fields.Length >= 4)
                {
                    string account = fields[2].Trim();
                    // The password is taken as sent, and its inner spaces are kept. Fields after
                    // the fourth are ignored.
                    var info = new USER_INFO_1003 { usri1003_password = fields[3] };
                    int parmErr;
                    // Status 0 means the password was set, and any other value is a network API
                    // error code.
                    int status = NetUserSetInfo(null, account, 1003, ref info, out parmErr);
                    LogUtil.Log(LogUtil.LOGLEVELINFO, "Password reset of " + account + " ended with " + status + ".");
                    ReportJobResult(jobId, status == 0, status == 0 ? "Password changed" : "Password change failed with error " + status, authtoken);
                }
                else
                {
                    LogUtil.Log(LogUtil.LOGLEVELINFO, "Unknown job: " + line.Trim());
                    ReportJobResult(jobId, false, "Unknown job " + jobType, authtoken);
                }
            }
        }

        private static void ReportJobResult(string jobId, bool success, string message, string authtoken)
        {
            // Any reply other than SUCCESS, including null for a failed request, is only logged,
            // and the result is not sent again.
            if (!"SUCCESS".Equals(ServerUtils.Call("JobResult", authtoken, "jobId=" + Uri.EscapeDataString(jobId) + "&status=" + (success ? "SUCCESS" : "FAILED") + "&message=" + Uri.EscapeDataString(message))))
            {
                LogUtil.Log(LogUtil.LOGLEVELINFO, "Reporting the result of job " + jobId + " failed.");
            }
        }
    }
}
