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
    /// AgentConfigurationsTab
    /// </summary>
    public partial class AgentConfigurationsTab : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 20 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
        internal System.Windows.Controls.TextBlock AgentTypeTextBox;
        
        #line default
        #line hidden
        
        
        #line 22 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
        internal System.Windows.Controls.ComboBox OStypeTextBlock;
        
        #line default
        #line hidden
        
        
        #line 26 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
        internal System.Windows.Controls.TextBlock VersionTextBlock;
        
        #line default
        #line hidden
        
        
        #line 29 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
        internal System.Windows.Controls.TextBox ServerNameTextBox;
        
        #line default
        #line hidden
        
        
        #line 34 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
        internal System.Windows.Controls.TextBox PortTextBox;
        
        #line default
        #line hidden
        
        
        #line 39 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
        internal System.Windows.Controls.TextBox JobScheduleIntervalTextBox;
        
        #line default
        #line hidden
        
        
        #line 42 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
        internal System.Windows.Controls.ComboBox JobScheduleCheckBox;
        
        #line default
        #line hidden
        
        
        #line 47 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
        internal System.Windows.Controls.TextBox AccountScheduleIntervalTextBlock;
        
        #line default
        #line hidden
        
        
        #line 48 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
        internal System.Windows.Controls.TextBlock AccountScheduleIntervalComboBox;
        
        #line default
        #line hidden
        
        
        #line 51 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
        internal System.Windows.Controls.TextBox UsernameTextBlock;
        
        #line default
        #line hidden
        
        
        #line 56 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
        internal System.Windows.Controls.TextBox OrgAgentKeyTextBlock;
        
        #line default
        #line hidden
        
        
        #line 60 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
        internal System.Windows.Controls.ComboBox LogLevel;
        
        #line default
        #line hidden
        
        
        #line 65 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
        internal System.Windows.Controls.CheckBox IncludeDisabledAccountCheckBox;
        
        #line default
        #line hidden
        
        
        #line 69 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
        internal System.Windows.Controls.TextBox AccountRegixPatternText;
        
        #line default
        #line hidden
        
        
        #line 73 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
        internal System.Windows.Controls.TextBox ListenerTimeoutTextBox;
        
        #line default
        #line hidden
        
        
        #line 74 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
        internal System.Windows.Controls.TextBlock ListenerTimeoutSeconds;
        
        #line default
        #line hidden
        
        
        #line 78 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
        internal System.Windows.Controls.ComboBox TrustedCertificate;
        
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
            System.Uri resourceLocater = new System.Uri("/AgentInstaller;component/tabcontrols/agentconfigurationstab.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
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
            this.AgentTypeTextBox = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 2:
            this.OStypeTextBlock = ((System.Windows.Controls.ComboBox)(target));
            
            #line 22 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
            this.OStypeTextBlock.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.OStypeTextBlock_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 3:
            this.VersionTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 4:
            this.ServerNameTextBox = ((System.Windows.Controls.TextBox)(target));
            
            #line 30 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
            this.ServerNameTextBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.ServerNameTextBox_TextChanged);
            
            #line default
            #line hidden
            return;
            case 5:
            this.PortTextBox = ((System.Windows.Controls.TextBox)(target));
            
            #line 35 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
            this.PortTextBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.PortTextBox_TextChanged);
            
            #line default
            #line hidden
            
            #line 36 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
            this.PortTextBox.LostFocus += new System.Windows.RoutedEventHandler(this.PortTextBox_LostFocus);
            
            #line default
            #line hidden
            return;
            case 6:
            this.JobScheduleIntervalTextBox = ((System.Windows.Controls.TextBox)(target));
            
            #line 40 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
            this.JobScheduleIntervalTextBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.JobScheduleIntervalTextBox_TextChanged);
            
            #line default
            #line hidden
            
            #line 41 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
            this.JobScheduleIntervalTextBox.LostFocus += new System.Windows.RoutedEventHandler(this.JobScheduleIntervalTextBox_LostFocus);
            
            #line default
            #line hidden
            return;
            case 7:
            this.JobScheduleCheckBox = ((System.Windows.Controls.ComboBox)(target));
            
            #line 42 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
            this.JobScheduleCheckBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.JobScheduleCheckBox_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 8:
            this.AccountScheduleIntervalTextBlock = ((System.Windows.Controls.TextBox)(target));
            
            #line 47 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
            this.AccountScheduleIntervalTextBlock.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.AccountScheduleIntervalTextBlock_TextChanged);
            
            #line default
            #line hidden
            
            #line 48 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
            this.AccountScheduleIntervalTextBlock.LostFocus += new System.Windows.RoutedEventHandler(this.AccountScheduleIntervalTextBlock_LostFocus);
            
            #line default
            #line hidden
            return;
            case 9:
            this.AccountScheduleIntervalComboBox = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 10:
            this.UsernameTextBlock = ((System.Windows.Controls.TextBox)(target));
            
            #line 52 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
            this.UsernameTextBlock.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.UsernameTextBlock_TextChanged);
            
            #line default
            #line hidden
            
            #line 53 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
            this.UsernameTextBlock.LostFocus += new System.Windows.RoutedEventHandler(this.UsernameTextBlock_LostFocus);
            
            #line default
            #line hidden
            return;
            case 11:
            this.OrgAgentKeyTextBlock = ((System.Windows.Controls.TextBox)(target));
            
            #line 57 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
            this.OrgAgentKeyTextBlock.LostFocus += new System.Windows.RoutedEventHandler(this.OrgAgentKeyTextBlock_LostFocus);
            
            #line default
            #line hidden
            return;
            case 12:
            this.LogLevel = ((System.Windows.Controls.ComboBox)(target));
            
            #line 61 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
            this.LogLevel.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.LogLevel_Selected);
            
            #line default
            #line hidden
            return;
            case 13:
            this.IncludeDisabledAccountCheckBox = ((System.Windows.Controls.CheckBox)(target));
            
            #line 65 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
            this.IncludeDisabledAccountCheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.IncludeDisabledAccountCheckBox_Checked);
            
            #line default
            #line hidden
            
            #line 66 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
            this.IncludeDisabledAccountCheckBox.Checked += new System.Windows.RoutedEventHandler(this.IncludeDisabledAccountCheckBox_Checked);
            
            #line default
            #line hidden
            return;
            case 14:
            this.AccountRegixPatternText = ((System.Windows.Controls.TextBox)(target));
            
            #line 70 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
            this.AccountRegixPatternText.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.AccountRegixPatternText_TextChanged);
            
            #line default
            #line hidden
            return;
            case 15:
            this.ListenerTimeoutTextBox = ((System.Windows.Controls.TextBox)(target));
            
            #line 73 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
            this.ListenerTimeoutTextBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.ListenerTimeoutText_TextChanged);
            
            #line default
            #line hidden
            return;
            case 16:
            this.ListenerTimeoutSeconds = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 17:
            this.TrustedCertificate = ((System.Windows.Controls.ComboBox)(target));
            
            #line 78 "..\..\..\..\TabControls\AgentConfigurationsTab.xaml"
            this.TrustedCertificate.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.TrustedCertificate_SelectionChanged);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}
