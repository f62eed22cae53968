using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AgentInstaller.ViewModel
{
    /// <summary>
    /// The progress view's result text. Setting the field directly changes the value without
    /// notifying the view.
    /// </summary>
    public class InstallationProgressWindowViewModel : INotifyPropertyChanged
    {
        public string installationResult;

        public event PropertyChangedEventHandler PropertyChanged;

        public string InstallationResult
        {
            get { return installationResult; }
            set
            {
                installationResult = value;
                OnPropertyChanged();
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
