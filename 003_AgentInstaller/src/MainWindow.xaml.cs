/*
 * Drives a three-tab wizard over the static InstallationData and AgentDetails, using header
 * buttons and Prev/Next to move between tabs. On the tab at index 2, Next validates the key, path,
 * server name and port, saves the conf file, and replaces the tabs with a progress view whose
 * background worker is started. While that view shows, the Prev and Next handlers are swapped for
 * Back and Exit, and Back swaps them back. Each selection change recolours the headers and sets
 * the buttons' text and enabled state from the installation type and whether the service is
 * installed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AgentInstaller.Utils;
using AgentInstaller.TabControls;
using AgentLibrary.ApplicationData;
using AgentLibrary.utils;
using Win32ServiceInstaller = Installer.ServiceInstaller;


namespace AgentInstaller
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Ends the whole process with code 0 instead of only closing the window.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Handle the close button click event
            Environment.Exit(0);
        }

        private void InstallationTypeHeaderButton_Click(object sender, RoutedEventArgs e)
        {
            MainTabControl.SelectedItem = InstallationTypeTabItem;
        }

        private void ConfigurationsHeaderButton_Click(object sender, RoutedEventArgs e)
        {
            MainTabControl.SelectedItem = configurationtabItem;
        }

        private void OperationsHeaderButton_Click(object sender, RoutedEventArgs e)
        {
            MainTabControl.SelectedItem = OperationsTabItem;
        }

        /// <summary>
        /// Does nothing on the first tab, so the index never drops below 0.
        /// </summary>
        private void PrevButton_Click(object sender, RoutedEventArgs e)
        {
            if (MainTabControl.SelectedIndex - 1 >= 0)
            {
                MainTabControl.SelectedIndex--;
            }
        }

        /// <summary>
        /// Index 2 starts the work. On index 0, an InstallationType of 3 jumps straight to index 2
        /// and skips index 1. Otherwise the index moves forward but never past 2. For example,
        /// index 1 becomes 2, and index 0 with any other type becomes 1.
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {

            if(MainTabControl.SelectedIndex==2)
            {
                StartInstallation();
            }
            else
            {
                if(MainTabControl.SelectedIndex==0 && InstallationData.InstallationType == 3)
                {
                    
                    MainTabControl.SelectedIndex = 2;
                    
                }
                else
                {
                    if (MainTabControl.SelectedIndex + 1 < 3)
                    {
                        MainTabControl.SelectedIndex++;
                    }
                }
                
            }
            
        }

        /// <summary>
        /// WPF also routes SelectionChanged from selectors nested inside the tabs, such as a
        /// ComboBox, to this handler, so the refresh can run without any tab change. That is
        /// harmless because it only recomputes the current state.
        /// </summary>
        private void MainTabControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            MainTabControlSelectionChangedMethod();
        }

        /// <summary>
        /// Applies a fixed blue background with white text. A null button is ignored.
        /// </summary>
        private static void UpdateHeaderButtonColor(Button button)
        {
            if (button != null)
            {
                button.Background = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#1b9ed2"));
                button.Foreground = System.Windows.Media.Brushes.White;
            }
        }
        /// <summary>
        /// Validation returns at the first empty field and selects the tab holding it. Nothing is
        /// saved and the worker is not started.
        /// </summary>
        private void StartInstallation()
        {
            try
            {
                // Uninstall needs no key, path or server settings. Each failed check sends the user
                // back to the tab that owns the field.
                if (InstallationData.InstallationType != InstallationType.Uninstall)
                {
                    // Validate installation key
                    if (string.IsNullOrEmpty(InstallationData.InstallationKey))
                    {
                        System.Windows.MessageBox.Show("Installation key cannot be empty");
                        MainTabControl.SelectedItem = InstallationTypeTabItem;
                        return;
                    }

                    // Validate installation path
                    if (string.IsNullOrEmpty(InstallationData.InstallationPath))
                    {
                        System.Windows.MessageBox.Show("Installation path cannot be empty");
                        MainTabControl.SelectedItem = InstallationTypeTabItem;
                        return;
                    }

                    // Validate server name
                    if (string.IsNullOrEmpty(AgentDetails.ServerName))
                    {
                        System.Windows.MessageBox.Show("Server name cannot be empty");
                        MainTabControl.SelectedItem = configurationtabItem;
                        return;
                    }

                    // Validate server port
                    if (string.IsNullOrEmpty(AgentDetails.ServerPort))
                    {
                        System.Windows.MessageBox.Show("Server port cannot be empty");
                        MainTabControl.SelectedItem = configurationtabItem;
                        return;
                    }
                }

                // Reached only after validation passes, or directly for Uninstall, so the conf
                // file is written before the worker starts.
                AgentUtil.SaveAgentDetailsinConfFile();

                // Start the installation process
                InstallationProgressGrid.Visibility = Visibility.Visible;
                MainTabControl.Visibility = Visibility.Collapsed;
                TabButtonGrid.Visibility = Visibility.Collapsed;
                NextButton.Content = "Exit";

                // Each handler is removed before the new one is added, so a single click never
                // runs both. While the progress view shows, Next exits and Prev returns to the
                // tabs.
                NextButton.Click -= NextButton_Click;
                NextButton.Click += ExitButton_Click;

                PrevButton.Click -= PrevButton_Click;
                PrevButton.Click += BackButton_Click;

                // Resets the result text and sets the bar to indeterminate before starting the
                // worker. If the worker is still busy, RunWorkerAsync throws
                // InvalidOperationException, and the catch below reports it.
                InstallationProgressWindow._installationProgressWindowViewModel.InstallationResult = "Processing...";
                InstallationProgressWindow.InstallationProgressBar.IsIndeterminate = true;
                InstallationProgressWindow.backgroundWorker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                LogUtil.Log(LogUtil.LOGLEVELINFO, $"Exception occured during installation : {ex.Message}.");
                System.Windows.MessageBox.Show($"Exception occured during installation : {ex.Message}.");
            }
        }

        /// <summary>
        /// Undoes the view and handler swaps made by StartInstallation. It calls the selection
        /// method because StartInstallation set Next's text to "Exit", and that text must be
        /// recomputed for the current tab.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            InstallationProgressGrid.Visibility = Visibility.Collapsed;
            MainTabControl.Visibility = Visibility.Visible;
            TabButtonGrid.Visibility = Visibility.Visible;
            MainTabControlSelectionChangedMethod();

            PrevButton.Click -= BackButton_Click;
            PrevButton.Click += PrevButton_Click;

            NextButton.Click -= ExitButton_Click;
            NextButton.Click += NextButton_Click;


            InstallationProgressWindow._installationProgressWindowViewModel.installationResult = "Processing...";

            // Runs after the tabs and handlers are restored.
            OperationsTab.ExecuteTests();
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Environment.Exit(0);
        }

        /// <summary>
        /// Sets Prev/Next and header styling for whichever tab is selected. A selected item that
        /// matches none of the three tabs changes nothing.
        /// </summary>
        private void MainTabControlSelectionChangedMethod()
        {
            // On the first tab there is nowhere to go back to, so Prev is disabled and Next always
            // reads "Next".
            if (MainTabControl.SelectedItem == InstallationTypeTabItem)
            {
                if (PrevButton != null)
                {
                    PrevButton.IsEnabled = false;
                }
                if (NextButton != null)
                {
                    NextButton.IsEnabled = true;
                    NextButton.Content = "Next";
                }
                InstallationTypeHeaderButtonTextBlock.Foreground = new SolidColorBrush(Colors.Black);
                ConfigurationsHeaderButtonTextBlock.Foreground = new SolidColorBrush(Colors.Gray);
                OperationsHeaderButtonTextBlock.Foreground = new SolidColorBrush(Colors.Gray);
            }
            else if (MainTabControl.SelectedItem == configurationtabItem)
            {
                // This highlight is applied but never removed by this class.
                UpdateHeaderButtonColor(ConfigurationsHeaderButton);
                if (PrevButton != null)
                {
                    PrevButton.IsEnabled = true;
                }
                if (NextButton != null)
                {
                    NextButton.IsEnabled = true;
                    NextButton.Content = "Next";
                }
                InstallationTypeHeaderButtonTextBlock.Foreground = new SolidColorBrush(Colors.Gray);
                ConfigurationsHeaderButtonTextBlock.Foreground = new SolidColorBrush(Colors.Black);
                OperationsHeaderButtonTextBlock.Foreground = new SolidColorBrush(Colors.Gray);
            }
            else if (MainTabControl.SelectedItem == OperationsTabItem)
            {
                UpdateHeaderButtonColor(OperationsHeaderButton);
                if (PrevButton != null)
                {
                    PrevButton.IsEnabled = true;
                }

                // Install is disabled while the service exists and Uninstall is disabled while it
                // does not. With another type the button reads Next and keeps its enabled state.
                if(InstallationData.InstallationType == InstallationType.Install)
                {
                    if (NextButton != null)
                    {
                        NextButton.Content = "Install";
                    }
                    // Queries the service on every visit to this tab, so the button reflects the
                    // service's current state, not its state at startup.
                    if (Win32ServiceInstaller.ServiceIsInstalled(ServiceData.ServiceName))
                    {
                        if (NextButton != null)
                        {
                            NextButton.IsEnabled = false;
                        }
                    }
                    else
                    {
                        if (NextButton != null)
                        {
                            NextButton.IsEnabled = true;
                        }
                    }




                }
                else if(InstallationData.InstallationType == InstallationType.Uninstall)
                {
                    if(NextButton != null) {
                        NextButton.Content = "Uninstall";
                    }
                    // The inverse of the Install check: Uninstall is available only while the
                    // service exists.
                    if (!Win32ServiceInstaller.ServiceIsInstalled(ServiceData.ServiceName))
                    {
                        if (NextButton != null)
                        {
                            NextButton.IsEnabled = false;
                        }
                    }
                    else
                    {
                        if (NextButton != null)
                        {
                            NextButton.IsEnabled = true;
                        }
                    }
                }
                else if (NextButton != null)
                {
                    NextButton.Content = "Next";
                }

                // Exactly one header label is black in each branch: the one for the selected tab.
                InstallationTypeHeaderButtonTextBlock.Foreground = new SolidColorBrush(Colors.Gray);
                ConfigurationsHeaderButtonTextBlock.Foreground = new SolidColorBrush(Colors.Gray);
                OperationsHeaderButtonTextBlock.Foreground = new SolidColorBrush(Colors.Black);
            }
        }
    }
}
