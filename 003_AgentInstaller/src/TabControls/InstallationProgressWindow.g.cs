namespace AgentInstaller.TabControls {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Shell;
    
    
    /// <summary>
    /// InstallationProgressWindow
    /// </summary>
    public partial class InstallationProgressWindow : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 17 "..\..\..\..\TabControls\InstallationProgressWindow.xaml"
        internal System.Windows.Controls.ProgressBar InstallationProgressBar;
        
        #line default
        #line hidden
        
        
        #line 18 "..\..\..\..\TabControls\InstallationProgressWindow.xaml"
        internal System.Windows.Controls.StackPanel InstallationProgressStackPanel;
        
        #line default
        #line hidden
        
        
        #line 19 "..\..\..\..\TabControls\InstallationProgressWindow.xaml"
        internal System.Windows.Controls.TextBlock ResultText;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/AgentInstaller;component/tabcontrols/installationprogresswindow.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\TabControls\InstallationProgressWindow.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            
            #line 9 "..\..\..\..\TabControls\InstallationProgressWindow.xaml"
            ((AgentInstaller.TabControls.InstallationProgressWindow)(target)).Loaded += new System.Windows.RoutedEventHandler(this.UserControl_Loaded);
            
            #line default
            #line hidden
            return;
            case 2:
            this.InstallationProgressBar = ((System.Windows.Controls.ProgressBar)(target));
            return;
            case 3:
            this.InstallationProgressStackPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 4:
            this.ResultText = ((System.Windows.Controls.TextBlock)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
