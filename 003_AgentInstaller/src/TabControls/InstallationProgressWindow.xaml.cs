using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using AgentInstaller.Utils;
using AgentInstaller.ViewModel;

namespace AgentInstaller.TabControls {
    public partial class InstallationProgressWindow : UserControl {
        /// <summary>
        /// Handlers are attached in UserControl_Loaded, so RunWorkerAsync must not be called before
        /// the control has loaded or the work runs with no handlers.
        /// </summary>
        internal BackgroundWorker backgroundWorker = new BackgroundWorker();

        public InstallationProgressWindowViewModel _installationProgressWindowViewModel = new InstallationProgressWindowViewModel();

        public InstallationProgressWindow() {
            InitializeComponent();
            DataContext = _installationProgressWindowViewModel;
        }

        /// <summary>
        /// Runs on the worker thread for the selected Install, ReInstall or Uninstall type; any
        /// other value falls back to a plain install without moving files. The returned string
        /// becomes the final result text.
        /// </summary>
        internal string Install() {
            string result;
            switch (AgentLibrary.ApplicationData.InstallationData.InstallationType) {
            case AgentLibrary.ApplicationData.InstallationType.Install:
                _installationProgressWindowViewModel.InstallationResult = "Installing the Agent..";
                AgentInstallationUtil.MoveToInstallationDirectory();
                result = AgentInstallationUtil.InstallAgent();
                break;
            case AgentLibrary.ApplicationData.InstallationType.ReInstall:
                _installationProgressWindowViewModel.InstallationResult = "Reinstalling the Agent..";
                AgentInstallationUtil.MoveToInstallationDirectory();
                result = AgentInstallationUtil.ReinstallAgent();
                break;
            case AgentLibrary.ApplicationData.InstallationType.Uninstall:
                _installationProgressWindowViewModel.InstallationResult = "Uninstalling the Agent..";
                result = AgentInstallationUtil.UninstallAgent();
                break;
            default:
                result = AgentInstallationUtil.InstallAgent();
                break;
            }
            return result;
        }

        /// <summary>
        /// Runs every time the control is loaded; the handlers are removed before they are
        /// attached, so each run installs once however often the control loads.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            InstallationProgressBar.IsIndeterminate = true;
            backgroundWorker.DoWork -= BackgroundWorker_DoWork;
            backgroundWorker.RunWorkerCompleted -= BackgroundWorker_RunWorkerCompleted;
            backgroundWorker.DoWork += BackgroundWorker_DoWork;
            backgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
        }

        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e) {
            e.Result = Install();
            // Keeps the indeterminate bar visible for at least five more seconds after the action
            // returns.
            Thread.Sleep(5000);
        }

        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            // If Install threw, reading Result would throw again, so its message is shown instead.
            _installationProgressWindowViewModel.InstallationResult = e.Error != null ? e.Error.Message : e.Result as string;
            InstallationProgressBar.IsIndeterminate = false;
            InstallationProgressBar.Value = 100d;
        }
    }
}
