/*
 * Sets the headings of three status cards and starts a check for each one as soon as the tab is
 * constructed. Each card is passed, with its key "server", "access" or "service", to
 * TestOperationutil.TestOperationAsync.
 */
using System.Windows;
using System.Windows.Controls;
using AgentInstaller.Utils;

namespace AgentInstaller.TabControls {
    public partial class OperationsTab : UserControl {
        public OperationsTab() {
            InitializeComponent();
            // The headings and icons are set before the checks start, so each card is already
            // labelled when its check begins.
            SetDefaultValuesinOperationUserControls();
            ExecuteTests();
        }

        internal void ExecuteTests() {
            TestOperationutil.TestOperationAsync(ServerStatusUserControl, "server");
            TestOperationutil.TestOperationAsync(RegistryStatusUserControl, "access");
            TestOperationutil.TestOperationAsync(ServiceStatusUserControl, "service");
        }

        private void SetDefaultValuesinOperationUserControls() {
            ServerStatusUserControl.MainHeading.Text = "Test Server Connection";
            RegistryStatusUserControl.MainHeading.Text = "Test Registry Access";
            ServiceStatusUserControl.MainHeading.Text = "Agent Service Status";
            // The service card swaps its refresh icon for a three-dot button.
            ServiceStatusUserControl.RefreshIcon.Visibility = Visibility.Collapsed;
            ServiceStatusUserControl.ThreeDotIconButton.Visibility = Visibility.Visible;
        }
    }
}
