#pragma warning disable 1591

namespace PRITEVEL {
    
    
    /// <summary>
    /// BCSettings
    /// </summary>
    public partial class BCSettings : System.Windows.Controls.Page, System.Windows.Markup.IComponentConnector {
        
        
        #line 22 "..\..\BCSettings.xaml"
        internal System.Windows.Controls.TabControl tabSettings;
        
        #line default
        #line hidden
        
        
        #line 27 "..\..\BCSettings.xaml"
        internal System.Windows.Controls.Label lblGeneric;
        
        #line default
        #line hidden
        
        
        #line 30 "..\..\BCSettings.xaml"
        internal System.Windows.Controls.RadioButton rbBasic;
        
        #line default
        #line hidden
        
        
        #line 31 "..\..\BCSettings.xaml"
        internal System.Windows.Controls.RadioButton rbAdvanced;
        
        #line default
        #line hidden
        
        
        #line 50 "..\..\BCSettings.xaml"
        internal System.Windows.Controls.StackPanel spCustomerExpience;
        
        #line default
        #line hidden
        
        
        #line 54 "..\..\BCSettings.xaml"
        internal System.Windows.Controls.RadioButton rbCEIYes;
        
        #line default
        #line hidden
        
        
        #line 55 "..\..\BCSettings.xaml"
        internal System.Windows.Controls.RadioButton rbCEINo;
        
        #line default
        #line hidden
        
        
        #line 56 "..\..\BCSettings.xaml"
        internal System.Windows.Documents.Hyperlink hypPrivacy;
        
        #line default
        #line hidden
        
        
        #line 57 "..\..\BCSettings.xaml"
        internal System.Windows.Documents.Hyperlink hypInfo;
        
        #line default
        #line hidden
        
        
        #line 58 "..\..\BCSettings.xaml"
        internal System.Windows.Documents.Hyperlink hypCollected;
        
        #line default
        #line hidden
        
        
        #line 68 "..\..\BCSettings.xaml"
        internal System.Windows.Controls.Button btnOK;
        
        #line default
        #line hidden
        
        
        #line 69 "..\..\BCSettings.xaml"
        internal System.Windows.Controls.Label lblOK;
        
        #line default
        #line hidden
        
        
        #line 71 "..\..\BCSettings.xaml"
        internal System.Windows.Controls.Button btnCancel;
        
        #line default
        #line hidden
        
        
        #line 72 "..\..\BCSettings.xaml"
        internal System.Windows.Controls.Label lblSkip;
        
        #line default
        #line hidden
        
        
        #line 75 "..\..\BCSettings.xaml"
        internal System.Windows.Controls.Button btnNext;
        
        #line default
        #line hidden
        
        
        #line 76 "..\..\BCSettings.xaml"
        internal System.Windows.Controls.Label lblNext;
        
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
            System.Uri resourceLocater = new System.Uri("/PRITEVEL;component/bcsettings.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\BCSettings.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            
            #line 6 "..\..\BCSettings.xaml"
            ((PRITEVEL.BCSettings)(target)).Loaded += new System.Windows.RoutedEventHandler(this.Page_Loaded);
            
            #line default
            #line hidden
            return;
            case 2:
            this.tabSettings = ((System.Windows.Controls.TabControl)(target));
            
            #line 22 "..\..\BCSettings.xaml"
            this.tabSettings.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.tabSettings_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 3:
            this.lblGeneric = ((System.Windows.Controls.Label)(target));
            return;
            case 4:
            this.rbBasic = ((System.Windows.Controls.RadioButton)(target));
            
            #line 30 "..\..\BCSettings.xaml"
            this.rbBasic.Checked += new System.Windows.RoutedEventHandler(this.control_Checked);
            
            #line default
            #line hidden
            
            #line 30 "..\..\BCSettings.xaml"
            this.rbBasic.Unchecked += new System.Windows.RoutedEventHandler(this.control_Checked);
            
            #line default
            #line hidden
            return;
            case 5:
            this.rbAdvanced = ((System.Windows.Controls.RadioButton)(target));
            
            #line 31 "..\..\BCSettings.xaml"
            this.rbAdvanced.Checked += new System.Windows.RoutedEventHandler(this.control_Checked);
            
            #line default
            #line hidden
            
            #line 31 "..\..\BCSettings.xaml"
            this.rbAdvanced.Unchecked += new System.Windows.RoutedEventHandler(this.control_Checked);
            
            #line default
            #line hidden
            return;
            case 6:
            this.spCustomerExpience = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 7:
            this.rbCEIYes = ((System.Windows.Controls.RadioButton)(target));
            
            #line 54 "..\..\BCSettings.xaml"
            this.rbCEIYes.Checked += new System.Windows.RoutedEventHandler(this.control_Checked);
            
            #line default
            #line hidden
            
            #line 54 "..\..\BCSettings.xaml"
            this.rbCEIYes.Unchecked += new System.Windows.RoutedEventHandler(this.control_Checked);
            
            #line default
            #line hidden
            return;
            case 8:
            this.rbCEINo = ((System.Windows.Controls.RadioButton)(target));
            
            #line 55 "..\..\BCSettings.xaml"
            this.rbCEINo.Checked += new System.Windows.RoutedEventHandler(this.control_Checked);
            
            #line default
            #line hidden
            
            #line 55 "..\..\BCSettings.xaml"
            this.rbCEINo.Unchecked += new System.Windows.RoutedEventHandler(this.control_Checked);
            
            #line default
            #line hidden
            return;
            case 9:
            this.hypPrivacy = ((System.Windows.Documents.Hyperlink)(target));
            
            #line 56 "..\..\BCSettings.xaml"
            this.hypPrivacy.Click += new System.Windows.RoutedEventHandler(this.hypPrivacy_Click);
            
            #line default
            #line hidden
            return;
            case 10:
            this.hypInfo = ((System.Windows.Documents.Hyperlink)(target));
            
            #line 57 "..\..\BCSettings.xaml"
            this.hypInfo.Click += new System.Windows.RoutedEventHandler(this.hypInfo_Click);
            
            #line default
            #line hidden
            return;
            case 11:
            this.hypCollected = ((System.Windows.Documents.Hyperlink)(target));
            
            #line 58 "..\..\BCSettings.xaml"
            this.hypCollected.Click += new System.Windows.RoutedEventHandler(this.hypCollected_Click);
            
            #line default
            #line hidden
            return;
            case 12:
            this.btnOK = ((System.Windows.Controls.Button)(target));
            
            #line 69 "..\..\BCSettings.xaml"
            this.btnOK.Click += new System.Windows.RoutedEventHandler(this.btnOK_Click);
            
            #line default
            #line hidden
            return;
            case 13:
            this.lblOK = ((System.Windows.Controls.Label)(target));
            return;
            case 14:
            this.btnCancel = ((System.Windows.Controls.Button)(target));
            
            #line 71 "..\..\BCSettings.xaml"
            this.btnCancel.Click += new System.Windows.RoutedEventHandler(this.btnCancel_Click);
            
            #line default
            #line hidden
            return;
            case 15:
            this.lblSkip = ((System.Windows.Controls.Label)(target));
            return;
            case 16:
            this.btnNext = ((System.Windows.Controls.Button)(target));
            
            #line 75 "..\..\BCSettings.xaml"
            this.btnNext.Click += new System.Windows.RoutedEventHandler(this.btnNext_Click);
            
            #line default
            #line hidden
            return;
            case 17:
            this.lblNext = ((System.Windows.Controls.Label)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
