/*
 * Installation-type tab that shows the install path, lets the user browse for a folder, and writes
 * each path or key edit straight into the static InstallationData.
 */
using AgentLibrary.ApplicationData;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Forms;
using AgentLibrary.utils;
using AgentInstaller.Handler;

using Path = System.Windows.Shapes.Path;
using MessageBox = System.Windows.MessageBox;


namespace AgentInstaller.components
{
    /// <summary>
    /// Interaction logic for InstallationTypeComponentControl.xaml
    /// </summary>
    public partial class InstallationTypeComponentControl : System.Windows.Controls.UserControl
    {
        public InstallationTypeComponentControl()
        {
            InitializeComponent();
            // Shows the saved path, or the working directory when none is set. Setting Text raises
            // TextChanged, so InstallationChangedPath also receives this starting value.
            InstallationPathTextBox.Text = InstallationData.InstallationPath==null ? Directory.GetCurrentDirectory() : InstallationData.InstallationPath;
        }

        private void BrowseFileButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            using (var folderDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // A cancelled dialog or a blank selection leaves the current path unchanged.
                    if (!string.IsNullOrWhiteSpace(folderDialog.SelectedPath))
                    {
                        InstallationPathTextBox.Text = folderDialog.SelectedPath;
                    }
                }
            }
        }

        private void InstallationPathTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Writes InstallationChangedPath, not InstallationPath, the field MainWindow checks
            // for emptiness.
            InstallationData.InstallationChangedPath = InstallationPathTextBox.Text;
        }

        private void InstallationKeyTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Stored untrimmed on every keystroke. MainWindow only rejects an empty key.
            InstallationData.InstallationKey = InstallationKeyTextBox.Text;
            
        }
    }
}
