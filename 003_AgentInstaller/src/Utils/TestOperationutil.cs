/*
 * Runs the installer's diagnostic tests on a BackgroundWorker and reports each result to the
 * control that asked for it: server reachability, registry access rights and service state. The
 * test name picks one DoWork handler. Every handler stores the control, a success flag and status
 * text in e.Result, and a shared completion handler unpacks them and calls StatusChanged on that
 * control. The registry and administrator checks are public helpers that turn any exception into
 * false.
 */
using AgentInstaller.components;
using AgentLibrary.ApplicationData;
using AgentLibrary.utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Win32;
using System.Security.Principal;
using ServiceState = Installer.ServiceState;
using Win32ServiceInstaller = Installer.ServiceInstaller;

namespace AgentInstaller.Utils
{
    class TestOperationutil
    {
        /// <summary>
        /// The control shows a loading status before the worker starts, and an unknown test name
        /// returns without starting one, so that status stays. The control is passed as the worker
        /// argument because the static handlers have no other reference to it.
        /// </summary>
        internal static void TestOperationAsync(OperationComponentControl operationComponentControl, string Testname)
        {
            operationComponentControl.StatusChanged(false, "Status : Loading");
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            if ("server".Equals(Testname))
            {
                backgroundWorker.DoWork += TestServerConnectionBackgroundWorker_DoWork;
            }
            else if ("access".Equals(Testname))
            {
                backgroundWorker.DoWork += TestAccessPermissionBackgroundWorker_DoWork;
            }
            else if ("service".Equals(Testname))
            {
                backgroundWorker.DoWork += TestServiceStatusBackgroundWorker_DoWork;
            }
            else
            {
                return;
            }
            backgroundWorker.RunWorkerCompleted += TestOperationBackgroundWorker_RunWorkerCompleted;
            // DoWork runs on a thread-pool thread, and RunWorkerCompleted is raised through the
            // SynchronizationContext that is current when this call is made.
            backgroundWorker.RunWorkerAsync(operationComponentControl);
        }

        private static void TestServiceStatusBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            OperationComponentControl operationComponentControl = (OperationComponentControl)e.Argument;
            try
            {
                if (!Win32ServiceInstaller.ServiceIsInstalled(ServiceData.ServiceName))
                    e.Result = new KeyValuePair<OperationComponentControl, KeyValuePair<bool,string>>(operationComponentControl, new KeyValuePair<bool, string>(false, "Status : The Service is not installed"));
                else
                {
                    ServiceState serviceStatus = Win32ServiceInstaller.GetServiceStatus(ServiceData.ServiceName);
                    // Only a running service counts as success, while a missing service or any
                    // other state gives false.
                    if (ServiceState.Running.Equals(serviceStatus))
                        e.Result = new KeyValuePair<OperationComponentControl, KeyValuePair<bool, string>>(operationComponentControl, new KeyValuePair<bool, string>(true, "Status : The Service is installed and running"));
                    else
                        e.Result = new KeyValuePair<OperationComponentControl, KeyValuePair<bool, string>>(operationComponentControl, new KeyValuePair<bool, string>(false, "Status : The Service is installed but not running"));
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(LogUtil.LOGLEVELINFO, string.Format("An exception accessing service console : {0}.", ex.Message));
                // Any exception from querying the service still produces a result, so the
                // completion handler has something to unpack.
                e.Result = new KeyValuePair<OperationComponentControl, KeyValuePair<bool, string>>(operationComponentControl, new KeyValuePair<bool, string>(false, "Status : Error accessing the service console"));
            }
        }

        private static void TestServerConnectionBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            OperationComponentControl operationComponentControl = (OperationComponentControl)e.Argument;
            try
            {
                // Success needs a non-empty response body. An empty body is a failure.
                if (!string.IsNullOrEmpty(RequestCallManager.GetRequest(ServerData.BaseUri, "")))
                    e.Result = new KeyValuePair<OperationComponentControl, KeyValuePair<bool, string>>(operationComponentControl, new KeyValuePair<bool, string>(true, "Status : Success"));
                else
                    e.Result = new KeyValuePair<OperationComponentControl, KeyValuePair<bool, string>>(operationComponentControl, new KeyValuePair<bool, string>(false, "Status : Failed"));
            }
            catch (Exception ex)
            {
                // Here the exception's own message, such as a connection error, is shown after the
                // "Status : " prefix.
                e.Result = new KeyValuePair<OperationComponentControl, KeyValuePair<bool, string>>(operationComponentControl, new KeyValuePair<bool, string>(false, "Status : " + ex.Message));
            }
        }

        private static void TestAccessPermissionBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            OperationComponentControl operationComponentControl = (OperationComponentControl)e.Argument;
            // Without administrator rights the registry is not probed at all.
            if (!IsAdministrator())
            {
                e.Result = new KeyValuePair<OperationComponentControl, KeyValuePair<bool, string>>(operationComponentControl, new KeyValuePair<bool, string>(false, "Status : Please run the program as Administrator"));
                return;
            }
            bool canRead = CanReadKey(AppData.RegistryPath);
            bool canWrite = CanWriteKey(AppData.RegistryPath);
            // The four read/write combinations map to four results, and only having both counts as
            // success.
            if (canRead && canWrite)
                e.Result = new KeyValuePair<OperationComponentControl, KeyValuePair<bool, string>>(operationComponentControl, new KeyValuePair<bool, string>(true, "Read and Write"));
            else if (canRead)
                e.Result = new KeyValuePair<OperationComponentControl, KeyValuePair<bool, string>>(operationComponentControl, new KeyValuePair<bool, string>(false, "Status : Read only"));
            else if (canWrite)
                e.Result = new KeyValuePair<OperationComponentControl, KeyValuePair<bool, string>>(operationComponentControl, new KeyValuePair<bool, string>(false, "Status : Write only"));
            else
                e.Result = new KeyValuePair<OperationComponentControl, KeyValuePair<bool, string>>(operationComponentControl, new KeyValuePair<bool, string>(false, "Status : No Permissions"));
        }

        private static void TestOperationBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // The cast expects the pair type that every DoWork handler stores. If a DoWork
                // handler threw, reading e.Result throws, the catch below logs it, and the control
                // keeps its loading status.
                KeyValuePair<OperationComponentControl, KeyValuePair <bool, string>> result = (KeyValuePair<OperationComponentControl, KeyValuePair<bool, string>>)e.Result;
                OperationComponentControl operationComponentControl = result.Key;
                KeyValuePair<bool, string> value = result.Value;
                bool status = value.Key;
                string message = value.Value;
                LogUtil.Log(LogUtil.LOGLEVELDEBUG, string.Format("Status for operation : {0} Message : {1}.", status, message));
                operationComponentControl.StatusChanged(status, message);
            } catch (Exception ex)
            {
                LogUtil.Log(LogUtil.LOGLEVELINFO, string.Format("An exception during test operation : {0}.", ex.Message));
                LogUtil.Log(LogUtil.LOGLEVELDEBUG, string.Format("An exception details : {0}.", ex));
            }
        }

        /// <summary>
        /// Opens the key under HKEY_LOCAL_MACHINE for writing; any exception, such as access
        /// denied, counts as no write access.
        /// </summary>
        public static bool CanWriteKey(string key)
        {
            try
            {
                // Only the part after the first backslash is opened under HKEY_LOCAL_MACHINE, so
                // "HKEY_LOCAL_MACHINE\SOFTWARE\App" becomes "SOFTWARE\App". A path without a
                // backslash is used whole, because IndexOf gives -1 and the substring starts at 0.
                // OpenSubKey returns null for an absent key, in which case ?. skips Close and true
                // is still returned.
                Registry.LocalMachine.OpenSubKey(key.Substring(key.IndexOf('\\') + 1), true)?.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Opens the key under HKEY_LOCAL_MACHINE for reading; any exception, such as access
        /// denied, counts as no read access.
        /// </summary>
        public static bool CanReadKey(string key)
        {
            try
            {
                // The path is trimmed as in CanWriteKey but opened read-only, so a key that grants
                // only read access still returns true here.
                Registry.LocalMachine.OpenSubKey(key.Substring(key.IndexOf('\\') + 1), false)?.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool IsAdministrator()
        {
            try
            {
                // Under UAC, a process that is not elevated reports false here even when the
                // account belongs to Administrators.
                return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch
            {
                return false;
            }
        }
    }
}
