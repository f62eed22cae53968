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
    /// OperationsTab
    /// </summary>
    public partial class OperationsTab : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 17 "..\..\..\..\TabControls\OperationsTab.xaml"
        internal AgentInstaller.components.OperationComponentControl ServerStatusUserControl;
        
        #line default
        #line hidden
        
        
        #line 19 "..\..\..\..\TabControls\OperationsTab.xaml"
        internal AgentInstaller.components.OperationComponentControl RegistryStatusUserControl;
        
        #line default
        #line hidden
        
        
        #line 22 "..\..\..\..\TabControls\OperationsTab.xaml"
        internal AgentInstaller.components.OperationComponentControl ServiceStatusUserControl;
        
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
            System.Uri resourceLocater = new System.Uri("/AgentInstaller;component/tabcontrols/operationstab.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\TabControls\OperationsTab.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.ServerStatusUserControl = ((AgentInstaller.components.OperationComponentControl)(target));
            return;
            case 2:
            this.RegistryStatusUserControl = ((AgentInstaller.components.OperationComponentControl)(target));
            return;
            case 3:
            this.ServiceStatusUserControl = ((AgentInstaller.components.OperationComponentControl)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
