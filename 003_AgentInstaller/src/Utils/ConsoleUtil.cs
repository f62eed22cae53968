using System.Runtime.InteropServices;

namespace AgentInstaller.Utils
{
    /// <summary>
    /// Lets the windowed installer write to the console it was started from.
    /// </summary>
    public static class ConsoleUtil
    {
        /// <summary>-1 attaches to the parent process's console.</summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool AttachConsole(int dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool FreeConsole();

        /// <summary>
        /// The parent shell printed its prompt when the installer started, so an Enter is sent to
        /// give the user a fresh prompt below the installer's output.
        /// </summary>
        public static void ExitFromCmd()
        {
            System.Windows.Forms.SendKeys.SendWait("{ENTER}");
        }
    }
}
