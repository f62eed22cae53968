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
    /// InstallationTypeTab
    /// </summary>
    public partial class InstallationTypeTab : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 18 "..\..\..\..\TabControls\InstallationTypeTab.xaml"
        internal System.Windows.Controls.ListBox InstallationTypeListBox;
        
        #line default
        #line hidden
        
        
        #line 22 "..\..\..\..\TabControls\InstallationTypeTab.xaml"
        internal AgentInstaller.components.InstallationTypeComponentControl InstallUserControl;
        
        #line default
        #line hidden
        
        
        #line 25 "..\..\..\..\TabControls\InstallationTypeTab.xaml"
        internal AgentInstaller.components.InstallationTypeComponentControl ReinstallUserControl;
        
        #line default
        #line hidden
        
        
        #line 28 "..\..\..\..\TabControls\InstallationTypeTab.xaml"
        internal AgentInstaller.components.InstallationTypeComponentControl UninstallUserControl;
        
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
            System.Uri resourceLocater = new System.Uri("/AgentInstaller;component/tabcontrols/installationtypetab.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\TabControls\InstallationTypeTab.xaml"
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
            this.InstallationTypeListBox = ((System.Windows.Controls.ListBox)(target));
            
            #line 19 "..\..\..\..\TabControls\InstallationTypeTab.xaml"
            this.InstallationTypeListBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.InstallationType_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 2:
            this.InstallUserControl = ((AgentInstaller.components.InstallationTypeComponentControl)(target));
            return;
            case 3:
            this.ReinstallUserControl = ((AgentInstaller.components.InstallationTypeComponentControl)(target));
            return;
            case 4:
            this.UninstallUserControl = ((AgentInstaller.components.InstallationTypeComponentControl)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
