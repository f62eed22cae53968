using System.Windows.Media;

namespace AgentInstaller.components
{
    /// <summary>
    /// One check on the Operations tab: a heading and the check's status line.
    /// </summary>
    public partial class OperationComponentControl : System.Windows.Controls.UserControl
    {
        public OperationComponentControl()
        {
            InitializeComponent();
        }

        /// <summary>Shows the message, green for a passed check and red otherwise.</summary>
        public void StatusChanged(bool status, string message)
        {
            StatusText.Text = message;
            StatusText.Foreground = status ? Brushes.Green : Brushes.Red;
        }
    }
}
