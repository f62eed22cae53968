/*
 * Copies the stored settings in AgentLibrary.ApplicationData.AgentDetails into the form's
 * controls, then writes user edits straight back into that same shared object from TextChanged,
 * SelectionChanged and Checked handlers. The schedule boxes are parsed as integers, and the job
 * interval is scaled by 60 while the unit combo is at index 1. The combo boxes store one string
 * for index 1 and the other string for any other index. The LostFocus handlers only warn about
 * blank fields and never restore a value.
 */
using System.Windows;
using System.Windows.Controls;
using AgentLibrary.utils;

namespace AgentInstaller.TabControls {
    public partial class AgentConfigurationsTab : UserControl {
        public AgentConfigurationsTab() {
            InitializeComponent();
            // This must follow InitializeComponent, which assigns the control fields and attaches
            // the handlers. Because the handlers are already attached, filling the controls also
            // runs them and writes the values back into AgentDetails.
            SetConfValues();
        }

        internal void SetConfValues() {
            AgentTypeTextBox.Text = AgentLibrary.ApplicationData.AgentDetails.AgentType;
            ServerNameTextBox.Text = AgentLibrary.ApplicationData.AgentDetails.ServerName;
            PortTextBox.Text = AgentLibrary.ApplicationData.AgentDetails.ServerPort;
            // Assigning Text raises TextChanged when the text differs, so the value is stored
            // again through the parsing handler. If the unit combo is at index 1 at that moment,
            // the handler multiplies it by 60.
            JobScheduleIntervalTextBox.Text = AgentLibrary.ApplicationData.AgentDetails.ScheduleInterval;
            AccountScheduleIntervalTextBlock.Text = AgentLibrary.ApplicationData.AgentDetails.UserAddScheduleInterval;
            UsernameTextBlock.Text = AgentLibrary.ApplicationData.AgentDetails.UserName;
            // Only the exact string "WindowsDomain" selects index 1. Any other value leaves the
            // combo at its current index rather than forcing it to 0.
            if ("WindowsDomain".Equals(AgentLibrary.ApplicationData.AgentDetails.OSType)) {
                OStypeTextBlock.SelectedIndex = 1;
            }
            OrgAgentKeyTextBlock.Text = AgentLibrary.ApplicationData.AgentDetails.OrgAgentKey;
            VersionTextBlock.Text = AgentLibrary.ApplicationData.AgentDetails.Version;
            IncludeDisabledAccountCheckBox.IsChecked = AgentLibrary.ApplicationData.AgentDetails.FetchDisabledAccount;
            AccountRegixPatternText.Text = AgentLibrary.ApplicationData.AgentDetails.AccountFilter;
            ListenerTimeoutTextBox.Text = AgentLibrary.ApplicationData.AgentDetails.ListenerTimeout;
            // The debug level maps to index 1 and any other stored value to index 0, so an
            // unexpected level is saved back as info once the combo raises its change event.
            if (AgentLibrary.ApplicationData.AgentDetails.AgentLogLevel == LogUtil.LOGLEVELDEBUG) {
                LogLevel.SelectedIndex = 1;
            } else {
                LogLevel.SelectedIndex = 0;
            }
            // As with the OS type, only "no" moves the selection, and any other value keeps the
            // current index.
            if ("no".Equals(AgentLibrary.ApplicationData.AgentDetails.TrustedCertificate)) {
                TrustedCertificate.SelectedIndex = 1;
            }
        }

        private void ServerNameTextBox_TextChanged(object sender, TextChangedEventArgs e) {
            AgentLibrary.ApplicationData.AgentDetails.ServerName = ServerNameTextBox.Text;
        }

        /// <summary>
        /// The port is stored as raw text with no numeric check. A blank value is only reported by
        /// PortTextBox_LostFocus.
        /// </summary>
        private void PortTextBox_TextChanged(object sender, TextChangedEventArgs e) {
            AgentLibrary.ApplicationData.AgentDetails.ServerPort = PortTextBox.Text;
        }

        private void JobScheduleIntervalTextBox_TextChanged(object sender, TextChangedEventArgs e) {
            try {
                // Empty text stores nothing, so clearing the box keeps the last parsed interval in
                // AgentDetails.
                if (!string.IsNullOrEmpty(JobScheduleIntervalTextBox.Text)) {
                    int interval = int.Parse(JobScheduleIntervalTextBox.Text);
                    // For example, text "5" stores "300" while index 1 is selected and "5" while
                    // index 0 is selected.
                    if (JobScheduleCheckBox.SelectedIndex == 1) {
                        interval *= 60;
                    }
                    AgentLibrary.ApplicationData.AgentDetails.ScheduleInterval = interval.ToString();
                }
            } catch {
                if (!"".Equals(JobScheduleIntervalTextBox.Text)) {
                    MessageBox.Show("Job Schedule Time should not contain characters");
                }
            }
        }

        private void AccountScheduleIntervalTextBlock_TextChanged(object sender, TextChangedEventArgs e) {
            try {
                // Emptiness is judged on the trimmed text, so a whitespace-only entry stores
                // nothing and shows no message. int.Parse accepts surrounding spaces and leading
                // zeros, so " 07 " is stored as "7".
                if (!string.IsNullOrEmpty(AccountScheduleIntervalTextBlock.Text.Trim())) {
                    AgentLibrary.ApplicationData.AgentDetails.UserAddScheduleInterval = int.Parse(AccountScheduleIntervalTextBlock.Text).ToString();
                }
            } catch {
                if (!"".Equals(AccountScheduleIntervalTextBlock.Text)) {
                    MessageBox.Show("User Schedule Time should not contain characters");
                }
            }
        }

        private void UsernameTextBlock_TextChanged(object sender, TextChangedEventArgs e) {
            AgentLibrary.ApplicationData.AgentDetails.UserName = UsernameTextBlock.Text;
        }

        /// <summary>
        /// There is no IsInitialized guard, so this also runs when SetConfValues sets the index,
        /// logging a change message each time.
        /// </summary>
        private void LogLevel_Selected(object sender, RoutedEventArgs e) {
            if (LogLevel.SelectedIndex == 1) {
                LogUtil.Log(LogUtil.LOGLEVELINFO, "Agent Log Level Changed to DEBUG.");
                AgentLibrary.ApplicationData.AgentDetails.AgentLogLevel = LogUtil.LOGLEVELDEBUG;
                return;
            }
            LogUtil.Log(LogUtil.LOGLEVELINFO, "Agent Log Level Changed to INFO.");
            AgentLibrary.ApplicationData.AgentDetails.AgentLogLevel = LogUtil.LOGLEVELINFO;
        }

        /// <summary>
        /// Wired to both Checked and Unchecked, so every toggle stores the current state. A null
        /// IsChecked leaves the stored flag unchanged.
        /// </summary>
        private void IncludeDisabledAccountCheckBox_Checked(object sender, RoutedEventArgs e) {
            if (IncludeDisabledAccountCheckBox.IsChecked.HasValue) {
                AgentLibrary.ApplicationData.AgentDetails.FetchDisabledAccount = IncludeDisabledAccountCheckBox.IsChecked.Value;
            }
        }

        private void AccountRegixPatternText_TextChanged(object sender, TextChangedEventArgs e) {
            AgentLibrary.ApplicationData.AgentDetails.AccountFilter = AccountRegixPatternText.Text;
        }

        private void OStypeTextBlock_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Selection changes raised before IsInitialized is true are ignored. After that, index
            // 1 stores "WindowsDomain" and every other index, including -1, stores "Windows".
            if (IsInitialized) {
                if (OStypeTextBlock.SelectedIndex == 1) {
                    LogUtil.Log(LogUtil.LOGLEVELINFO, "OS type changed to Windows Domain.");
                    AgentLibrary.ApplicationData.AgentDetails.OSType = "WindowsDomain";
                    return;
                }
                LogUtil.Log(LogUtil.LOGLEVELINFO, "OS type changed to Windows.");
                AgentLibrary.ApplicationData.AgentDetails.OSType = "Windows";
            }
        }

        private void TrustedCertificate_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Same guard and mapping as the OS type: index 1 stores "no" and any other index
            // stores "yes".
            if (IsInitialized) {
                if (TrustedCertificate.SelectedIndex == 1) {
                    LogUtil.Log(LogUtil.LOGLEVELINFO, "Trusted Certificate changed to no.");
                    AgentLibrary.ApplicationData.AgentDetails.TrustedCertificate = "no";
                    return;
                }
                LogUtil.Log(LogUtil.LOGLEVELINFO, "Trusted Certificate changed to yes.");
                AgentLibrary.ApplicationData.AgentDetails.TrustedCertificate = "yes";
            }
        }

        /// <summary>
        /// Converts the already stored interval to the new unit instead of re-reading the text box:
        /// 5 becomes 300 on moving to index 1, and 300 becomes 5 on moving to index 0. Division
        /// truncates, so 90 becomes 1. Any other index stores 60. The stored value must be integer
        /// text, or int.Parse throws out of this handler.
        /// </summary>
        private void JobScheduleCheckBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (IsInitialized) {
                int interval = 60;
                if (JobScheduleCheckBox.SelectedIndex == 1) {
                    interval = int.Parse(AgentLibrary.ApplicationData.AgentDetails.ScheduleInterval) * 60;
                } else if (JobScheduleCheckBox.SelectedIndex == 0) {
                    interval = int.Parse(AgentLibrary.ApplicationData.AgentDetails.ScheduleInterval) / 60;
                }
                AgentLibrary.ApplicationData.AgentDetails.ScheduleInterval = interval.ToString();
            }
        }

        private void ServerNameTextBox_LostFocus(object sender, RoutedEventArgs e) {
            if (string.IsNullOrWhiteSpace(ServerNameTextBox.Text)) {
                MessageBox.Show("Enter valid servername");
            }
        }

        /// <summary>
        /// Like the other LostFocus handlers, this only warns. The blank text has already been
        /// stored by the TextChanged handler, and focus is not moved back.
        /// </summary>
        private void PortTextBox_LostFocus(object sender, RoutedEventArgs e) {
            if (string.IsNullOrWhiteSpace(PortTextBox.Text)) {
                MessageBox.Show("Enter valid port number");
            }
        }

        private void JobScheduleIntervalTextBox_LostFocus(object sender, RoutedEventArgs e) {
            if (string.IsNullOrWhiteSpace(JobScheduleIntervalTextBox.Text)) {
                MessageBox.Show("Enter valid job schedule interval");
            }
        }

        private void AccountScheduleIntervalTextBlock_LostFocus(object sender, RoutedEventArgs e) {
            if (string.IsNullOrWhiteSpace(AccountScheduleIntervalTextBlock.Text)) {
                MessageBox.Show("Enter valid account schedule interval");
            }
        }

        private void UsernameTextBlock_LostFocus(object sender, RoutedEventArgs e) {
            if (string.IsNullOrWhiteSpace(UsernameTextBlock.Text)) {
                MessageBox.Show("Enter valid username");
            }
        }

        private void OrgAgentKeyTextBlock_LostFocus(object sender, RoutedEventArgs e) {
            if (string.IsNullOrWhiteSpace(OrgAgentKeyTextBlock.Text)) {
                MessageBox.Show("Enter valid orgagentkey");
            }
        }

        private void ListenerTimeoutText_TextChanged(object sender, TextChangedEventArgs e) {
            // Stored exactly as typed, with no numeric check.
            AgentLibrary.ApplicationData.AgentDetails.ListenerTimeout = ListenerTimeoutTextBox.Text;
        }
    }
}
