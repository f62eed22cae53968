/*
 * Wraps the Win32 service control manager through P/Invoke so an installer can create, start,
 * stop, query and delete Windows services on the local machine, reporting through Log.LogMessage.
 * Every public method opens its own manager handle with full access and closes it before
 * returning, so no handle or state is kept between calls. DeleteWindowsService, StopService and
 * isServiceAvailable open and close handles inline and only log failures. StartService, Uninstall
 * and GetServiceStatus go through WithService, which closes both handles in finally blocks; the
 * first two throw on failure. InstallAndStart reuses or creates a service, sets its description,
 * starts it, and writes progress into a caller's StringBuilder instead of throwing.
 */
using KMPUtility;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Installer
{
    public static class ServiceInstaller
    {
        /// <summary>
        /// These three values are passed to CreateService as service type, start type and error
        /// control; start type 2 makes the service start automatically at boot.
        /// </summary>
        private const int SERVICE_WIN32_OWN_PROCESS = 0x00000010;
        private const int SERVICE_BOOT_FLAG_AUTO_START = 0x00000002;
        private const int SERVICE_ERROR_NORMAL = 0x00000001;
        private const int SC_MANAGER_ALL_ACCESS = 0xf003F;
        private const int SERVICE_STOP = 0x00000020;
        private const int SERVICE_QUERY_STATUS = 0x00000004;
        private const int SERVICE_ALL_ACCESS = 0xF01FF;

        /// <summary>
        /// Passed to OpenSCManager; only the full-access right is defined here.
        /// </summary>
        [Flags]
        public enum ScmAccessRights : uint
        {
            AllAccess = 0xF003F
        }

        /// <summary>
        /// Bit flags, so rights can be combined with |; AllAccess already includes every other
        /// member listed.
        /// </summary>
        [Flags]
        public enum ServiceAccessRights : uint
        {
            AllAccess = 0xF01FF,
            QueryConfig = 0x00000001,
            ChangeConfig = 0x00000002,
            QueryStatus = 0x00000004,
            EnumerateDependents = 0x00000008,
            Start = 0x00000010,
            Stop = 0x00000020,
            PauseContinue = 0x00000040,
            Interrogate = 0x00000080,
            Delete = 0x00010000
        }

        /// <summary>
        /// Null machine and database names select the local machine and its default service
        /// database; failure comes back as IntPtr.Zero, not as an exception.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern IntPtr OpenSCManager(string lpMachineName, string lpDatabaseName, ScmAccessRights dwDesiredAccess);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName, ServiceAccessRights dwDesiredAccess);

        /// <summary>
        /// Returns IntPtr.Zero when the service cannot be created, for example when the name
        /// already exists.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern IntPtr CreateService(
            IntPtr hSCManager,
            string lpServiceName,
            string lpDisplayName,
            ServiceAccessRights dwDesiredAccess,
            int dwServiceType,
            int dwStartType,
            int dwErrorControl,
            string lpBinaryPathName,
            string lpLoadOrderGroup,
            IntPtr lpdwTagId,
            string lpDependencies,
            string lpServiceStartName,
            string lpPassword);

        /// <summary>
        /// Marshalled as a pointer to a UTF-16 string, the form ChangeServiceConfig2 expects for
        /// info level 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SERVICE_DESCRIPTION
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpDescription;
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool ChangeServiceConfig2(
            IntPtr hService,
            int dwInfoLevel,
            ref SERVICE_DESCRIPTION lpInfo);


        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool StartService(IntPtr hService, uint dwNumServiceArgs, IntPtr lpServiceArgVectors);

        /// <summary>
        /// Seven 32-bit fields in Win32 order; filled by ControlService and QueryServiceStatus, and
        /// dwCurrentState maps onto ServiceState.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SERVICE_STATUS
        {
            public int dwServiceType;
            public int dwCurrentState;
            public int dwControlsAccepted;
            public int dwWin32ExitCode;
            public int dwServiceSpecificExitCode;
            public int dwCheckPoint;
            public int dwWaitHint;
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool ControlService(IntPtr hService, uint dwControl, ref SERVICE_STATUS lpServiceStatus);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool QueryServiceStatus(IntPtr hService, ref SERVICE_STATUS lpServiceStatus);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DeleteService(IntPtr hService);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CloseServiceHandle(IntPtr hSCObject);

        /// <summary>
        /// Logs every outcome and never throws. DeleteService only marks the service for deletion;
        /// Windows removes it once it has stopped and all its handles are closed.
        /// </summary>
        public static void DeleteWindowsService(string serviceName)
        {
            IntPtr scmHandle = OpenSCManager(null, null, ScmAccessRights.AllAccess);

            if (scmHandle == IntPtr.Zero)
            {
                Log.LogMessage("Failed to open service manager.", true);
                return;
            }

            IntPtr serviceHandle = OpenService(scmHandle, serviceName, ServiceAccessRights.AllAccess);
            if (serviceHandle == IntPtr.Zero)
            {
                Log.LogMessage("Failed to open service:" + serviceName, true);
                CloseServiceHandle(scmHandle);
                return;
            }

            if (DeleteService(serviceHandle))
            {
                Log.LogMessage("Service" + serviceName + " deleted successfully.", true);
            }
            else
            {
                Log.LogMessage("Failed to delete service: " + serviceName, true);
            }

            // The service handle is closed before the manager handle it was opened from.
            CloseServiceHandle(serviceHandle);
            CloseServiceHandle(scmHandle);
        }

        /// <summary>
        /// Control code 1 asks the service to stop; success means the request was accepted, not
        /// that the service has stopped, hence the "is stopping" message.
        /// </summary>
        public static void StopService(string serviceName)
        {
            IntPtr scmHandle = OpenSCManager(null, null, ScmAccessRights.AllAccess);

            if(scmHandle == IntPtr.Zero)
            {
                Log.LogMessage("Failed to open service manager.", true);
                return;
            }

            IntPtr serviceHandle = OpenService(scmHandle, serviceName, ServiceAccessRights.AllAccess);
            if (serviceHandle == IntPtr.Zero)
            {
                Log.LogMessage("Failed to open service:" + serviceName, true);
                CloseServiceHandle(scmHandle);
                return;
            }

            SERVICE_STATUS status = new SERVICE_STATUS();
            if (ControlService(serviceHandle, /*SERVICE_CONTROL_STOP*/1, ref status))
            {
                Log.LogMessage("Service " + serviceName + " is stopping...", true);
            }
            else
            {
                Log.LogMessage("Failed to stop service: " + serviceName, true);
            }

            CloseServiceHandle(serviceHandle);
            CloseServiceHandle(scmHandle);
        }

        /// <summary>
        /// Returns one of three strings. Full access is requested, so a service that exists but
        /// cannot be opened with those rights also yields SERVICE_NOT_AVAILABLE.
        /// </summary>
        public static string isServiceAvailable(string serviceName)
        {
            IntPtr scmHandle = OpenSCManager(null, null, ScmAccessRights.AllAccess);
            string status = "SERVICE_NOT_AVAILABLE";
            try
            {
                IntPtr serviceHandle = OpenService(scmHandle, serviceName, ServiceAccessRights.AllAccess);
                if (serviceHandle != IntPtr.Zero)
                {
                    CloseServiceHandle(serviceHandle);
                    return "SERVICE_AVAILABLE";
                }
            }
            catch (Exception)
            {
                // Win32 failures come back as a zero handle, so this branch is reached only
                // through an exception raised by the calls themselves.
                return "FAILED_TO_CHK";
            }
            finally
            {
                CloseServiceHandle(scmHandle);
            }
            return status;
        }

        /// <summary>
        /// True only for SERVICE_AVAILABLE; FAILED_TO_CHK counts as not installed.
        /// </summary>
        public static bool ServiceIsInstalled(string serviceName)
        {
            return "SERVICE_AVAILABLE".Equals(isServiceAvailable(serviceName));
        }

        /// <summary>Throws when the service cannot be opened or started.</summary>
        public static void StartService(string serviceName)
        {
            // The whenMissing delegate throws inside WithService, whose finally blocks still close
            // the manager handle. GetLastWin32Error is read straight after the failed call, which
            // works because the import sets SetLastError.
            WithService(serviceName, ServiceAccessRights.AllAccess,
                () => throw new ApplicationException("Could not open service " + serviceName + "."),
                serviceHandle =>
                {
                    if (!StartService(serviceHandle, 0, IntPtr.Zero))
                    {
                        throw new ApplicationException("Failed to start service " + serviceName + ": error " + Marshal.GetLastWin32Error() + ".");
                    }
                    Log.LogMessage("Service " + serviceName + " started.", true);
                    return true;
                });
        }

        /// <summary>Stops the service when it runs, then deletes it; throws when it is not installed or not deleted.</summary>
        public static void Uninstall(string serviceName)
        {
            WithService(serviceName, ServiceAccessRights.AllAccess,
                () => throw new ApplicationException("Service " + serviceName + " is not installed."),
                serviceHandle =>
                {
                    // If the status query fails, the stop step is skipped and deletion is
                    // attempted anyway. The stop request is not awaited and its result is not
                    // checked; deletion of a service that is still stopping completes once it
                    // stops.
                    SERVICE_STATUS status = new SERVICE_STATUS();
                    // ServiceState.Stopped is 1, the value Win32 reports for a stopped service.
                    if (QueryServiceStatus(serviceHandle, ref status) && status.dwCurrentState != (int)ServiceState.Stopped)
                    {
                        ControlService(serviceHandle, /*SERVICE_CONTROL_STOP*/1, ref status);
                    }
                    if (!DeleteService(serviceHandle))
                    {
                        throw new ApplicationException("Could not delete service " + serviceName + ": error " + Marshal.GetLastWin32Error() + ".");
                    }
                    Log.LogMessage("Service " + serviceName + " deleted.", true);
                    return true;
                });
        }

        /// <summary>NotFound when the service is not installed, Unknown when its state cannot be read.</summary>
        public static ServiceState GetServiceStatus(string serviceName)
        {
            // Needs only query rights, so it can succeed where full access would be refused. The
            // cast works because ServiceState 1 to 7 match Win32 states: dwCurrentState 4 becomes
            // Running.
            return WithService(serviceName, ServiceAccessRights.QueryStatus,
                () => ServiceState.NotFound,
                serviceHandle =>
                {
                    SERVICE_STATUS status = new SERVICE_STATUS();
                    return QueryServiceStatus(serviceHandle, ref status) ? (ServiceState)status.dwCurrentState : ServiceState.Unknown;
                });
        }

        /// <summary>
        /// Opens the service, runs action on its handle and closes both handles; whenMissing
        /// answers when the service cannot be opened.
        /// </summary>
        private static T WithService<T>(string serviceName, ServiceAccessRights access, Func<T> whenMissing, Func<IntPtr, T> action)
        {
            // The nested finally blocks close the service handle before the manager handle.
            // Exceptions from action or whenMissing propagate to the caller after both handles are
            // closed. The bool results returned by the StartService and Uninstall lambdas are
            // discarded.
            IntPtr scmHandle = OpenSCManager(null, null, ScmAccessRights.AllAccess);
            try
            {
                IntPtr serviceHandle = OpenService(scmHandle, serviceName, access);
                if (serviceHandle == IntPtr.Zero)
                {
                    return whenMissing();
                }
                try
                {
                    return action(serviceHandle);
                }
                finally
                {
                    CloseServiceHandle(serviceHandle);
                }
            }
            finally
            {
                CloseServiceHandle(scmHandle);
            }
        }

        /// <summary>
        /// Exceptions raised inside, including its own install and start failures, are caught and
        /// appended to response as "Error: " plus the message, so callers must read response rather
        /// than expect an exception.
        /// </summary>
        public static void InstallAndStart(string serviceName, string displayName, string fileName, StringBuilder response, string serviceDescription = null)
        {
            IntPtr scmHandle = OpenSCManager(null, null, ScmAccessRights.AllAccess);
            IntPtr hService = IntPtr.Zero;
            try
            {
                // The binary path may be a quoted executable followed by its arguments.
                string exePath = fileName.StartsWith("\"") ? fileName.Substring(1, fileName.IndexOf('"', 1) - 1) : fileName;
                // For "\"a.exe\" -x", IndexOf('"', 1) is 6 and Substring(1, 5) yields a.exe. A
                // leading quote with no closing quote gives a negative length, and the resulting
                // exception is reported as an Error.
                if (!File.Exists(exePath))
                {
                    response.Append(fileName + " not found in Installation Directory\n");
                    Log.LogMessage(fileName + " not found in Installation Directory\n");
                    return;
                }

                // An existing service is reused as is; creation happens only when opening fails.
                hService = OpenService(scmHandle, serviceName, ServiceAccessRights.AllAccess);
                if (hService == IntPtr.Zero)
                {
                    // Registers the service to run in its own process and to start automatically.
                    // fileName becomes the binary path, quoted unless it already starts with a
                    // quote, and null account and password arguments mean it runs as LocalSystem.
                    hService = CreateService(
                        scmHandle,
                        serviceName,
                        displayName,
                        ServiceAccessRights.AllAccess,
                        SERVICE_WIN32_OWN_PROCESS,
                        SERVICE_BOOT_FLAG_AUTO_START,
                        SERVICE_ERROR_NORMAL,
                        fileName.StartsWith("\"") ? fileName : "\"" + fileName + "\"",
                        null,
                        IntPtr.Zero,
                        null,
                        null,
                        null);

                    if (hService == IntPtr.Zero)
                    {
                        Log.LogMessage("Failed to install service\n");
                        throw new ApplicationException("Failed to install service\n");
                    }
                    Log.LogMessage("Installed successfully\n");
                    response.Append("Installed successfully\n");
                }

                // Applied both to a new service and to an existing one. The result of
                // ChangeServiceConfig2 is not checked, so the start goes ahead either way.
                if (!string.IsNullOrEmpty(serviceDescription))
                {
                    var sd = new SERVICE_DESCRIPTION { lpDescription = serviceDescription };
                    ChangeServiceConfig2(hService, /*SERVICE_CONFIG_DESCRIPTION*/1, ref sd);
                }

                Log.LogMessage("Starting the service...\n");
                response.Append("Starting the service...\n");
                // Starting a service that is already running fails, and this path reports it as a
                // failed start.
                if (StartService(hService, 0, IntPtr.Zero))
                {
                    Log.LogMessage("Service started successfully...\n");
                    response.Append("Service started successfully...\n");
                }
                else
                {
                    Log.LogMessage("Failed to start service\n");
                    throw new ApplicationException("Failed to start service\n");
                }
            }
            catch (Exception ex)
            {
                Log.LogMessage("Error: " + ex.Message + "\n");
                response.Append("Error: " + ex.Message + "\n");
            }
            finally
            {
                // hService is still zero when the file check returned early or CreateService
                // failed.
                if (hService != IntPtr.Zero)
                {
                    CloseServiceHandle(hService);
                }
                CloseServiceHandle(scmHandle);
            }
        }
    }

    /// <summary>The Windows service states, as SERVICE_STATUS.dwCurrentState reports them.</summary>
    public enum ServiceState
    {
        /// <summary>
        /// Unknown and NotFound are not Win32 states; GetServiceStatus returns them when the status
        /// query fails or the service cannot be opened.
        /// </summary>
        Unknown = -1,
        NotFound = 0,
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    /// <summary>
    /// Mixed string marshalling: shc_configID as an ANSI pointer, the two JSON fields as UTF-16
    /// pointers, and the bool as a default 4-byte Win32 BOOL.
    /// </summary>
    public struct MEA_INTERFACE_SERVER_HTTP_CONFIGURATIONS
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string shc_configID;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string shc_headerParamJson;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string shc_queryParamJson;

        public bool shc_override_server_certificate_validation;
    }

}
