/*
 * Lets the user choose install, reinstall or uninstall from a list of three
 * InstallationTypeComponentControl cards, and records the choice in
 * AgentLibrary.ApplicationData.InstallationData.InstallationType. On every selection change, all
 * ticks are reset to gray, the chosen card is marked green and mapped to a type, and the key and
 * path boxes are then enabled only on the card matching that type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AgentInstaller.components;

namespace AgentInstaller.TabControls {
    public partial class InstallationTypeTab : UserControl {
        public InstallationTypeTab() {
            InitializeComponent();
            SetDefaultTexts();
            // Only the install card is pre-filled with the stored installation path; the reinstall
            // card's path box starts as the XAML defines it.
            InstallUserControl.InstallationPathTextBox.Text = AgentLibrary.ApplicationData.InstallationData.InstallationPath;
        }

        private void SetDefaultTexts() {
            InstallUserControl.MainHeading.Text = "Install";
            InstallUserControl.Description.Text = "To install the agent service";
            ReinstallUserControl.MainHeading.Text = "Reinstall";
            ReinstallUserControl.Description.Text = "To update the new user auth token to the agent service";
            UninstallUserControl.MainHeading.Text = "Uninstall";
            UninstallUserControl.Description.Text = "To uninstall the agent service";
            // Collapsing the input grid means the uninstall card shows no key or path fields at
            // all.
            UninstallUserControl.InputFieldGrid.Visibility = Visibility.Collapsed;
        }

        private void InstallationType_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Resetting every card first leaves at most one green card after the selected one is
            // marked.
            SetSelectiontoDefault();
            // If nothing is selected, or the item is not a ListBoxItem, all cards stay gray and
            // the stored installation type is not changed.
            ListBoxItem selectedItem = InstallationTypeListBox.SelectedItem as ListBoxItem;
            if (selectedItem != null) {
                InstallationTypeComponentControl selectedControl = selectedItem.Content as InstallationTypeComponentControl;
                SetSelectedInstallationItemUserControl(selectedControl);
                // This must run after SetSelectedInstallationItemUserControl, because it reads the
                // type that call has just stored.
                TextboxesIsEnabledInInstallationItemUserControl();
            }
        }

        private void TextboxesIsEnabledInInstallationItemUserControl() {
            switch (AgentLibrary.ApplicationData.InstallationData.InstallationType) {
            case AgentLibrary.ApplicationData.InstallationType.Install:
                InstallUserControl.InstallationKeyTextBox.IsEnabled = true;
                InstallUserControl.InstallationPathTextBox.IsEnabled = true;
                ReinstallUserControl.InstallationKeyTextBox.IsEnabled = false;
                ReinstallUserControl.InstallationPathTextBox.IsEnabled = false;
                return;
            case AgentLibrary.ApplicationData.InstallationType.ReInstall:
                InstallUserControl.InstallationKeyTextBox.IsEnabled = false;
                InstallUserControl.InstallationPathTextBox.IsEnabled = false;
                ReinstallUserControl.InstallationKeyTextBox.IsEnabled = true;
                ReinstallUserControl.InstallationPathTextBox.IsEnabled = true;
                return;
            // Uninstall disables the boxes on both other cards, so no key or path can be edited
            // while it is chosen.
            case AgentLibrary.ApplicationData.InstallationType.Uninstall:
                InstallUserControl.InstallationKeyTextBox.IsEnabled = false;
                InstallUserControl.InstallationPathTextBox.IsEnabled = false;
                ReinstallUserControl.InstallationKeyTextBox.IsEnabled = false;
                ReinstallUserControl.InstallationPathTextBox.IsEnabled = false;
                return;
            // Any other type leaves every box's enabled state as it already was.
            default:
                return;
            }
        }

        private void SetSelectedInstallationItemUserControl(InstallationTypeComponentControl installationItemUserControl) {
            if (installationItemUserControl != null) {
                // A null control, such as a ListBoxItem whose content is not a card, marks nothing
                // and keeps the previous installation type.
                installationItemUserControl.TickBorder.BorderBrush = Brushes.Green;
                installationItemUserControl.tick.Fill = Brushes.Green;
                // Matching is by reference: any control other than Uninstall or Install, including
                // an unexpected one, counts as reinstall.
                if (installationItemUserControl == UninstallUserControl) {
                    AgentLibrary.ApplicationData.InstallationData.InstallationType = AgentLibrary.ApplicationData.InstallationType.Uninstall;
                } else if (installationItemUserControl == InstallUserControl) {
                    AgentLibrary.ApplicationData.InstallationData.InstallationType = AgentLibrary.ApplicationData.InstallationType.Install;
                } else {
                    AgentLibrary.ApplicationData.InstallationData.InstallationType = AgentLibrary.ApplicationData.InstallationType.ReInstall;
                }
            }
        }

        private void SetSelectiontoDefault() {
            InstallUserControl.TickBorder.BorderBrush = Brushes.LightGray;
            InstallUserControl.tick.Fill = Brushes.LightGray;
            ReinstallUserControl.TickBorder.BorderBrush = Brushes.LightGray;
            ReinstallUserControl.tick.Fill = Brushes.LightGray;
            UninstallUserControl.TickBorder.BorderBrush = Brushes.LightGray;
            UninstallUserControl.tick.Fill = Brushes.LightGray;
        }
    }
}
