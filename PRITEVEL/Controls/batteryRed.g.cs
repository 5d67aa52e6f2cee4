#pragma warning disable 1591

namespace PRITEVEL.Controls {
    
    
    /// <summary>
    /// batteryRed
    /// </summary>
    public partial class batteryRed : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 14 "..\..\..\Controls\batteryRed.xaml"
        internal System.Windows.Controls.Canvas Layer_2;
        
        #line default
        #line hidden
        
        
        #line 15 "..\..\..\Controls\batteryRed.xaml"
        internal System.Windows.Shapes.Ellipse Ellipse_0;
        
        #line default
        #line hidden
        
        
        #line 16 "..\..\..\Controls\batteryRed.xaml"
        internal System.Windows.Shapes.Path Path;
        
        #line default
        #line hidden
        
        
        #line 18 "..\..\..\Controls\batteryRed.xaml"
        internal System.Windows.Shapes.Ellipse Ellipse_1;
        
        #line default
        #line hidden
        
        
        #line 19 "..\..\..\Controls\batteryRed.xaml"
        internal System.Windows.Shapes.Path Path_2;
        
        #line default
        #line hidden
        
        
        #line 28 "..\..\..\Controls\batteryRed.xaml"
        internal System.Windows.Controls.Canvas Layer_1;
        
        #line default
        #line hidden
        
        
        #line 32 "..\..\..\Controls\batteryRed.xaml"
        internal System.Windows.Shapes.Ellipse Ellipse_6;
        
        #line default
        #line hidden
        
        
        #line 33 "..\..\..\Controls\batteryRed.xaml"
        internal System.Windows.Shapes.Path Path_7;
        
        #line default
        #line hidden
        
        
        #line 34 "..\..\..\Controls\batteryRed.xaml"
        internal System.Windows.Shapes.Path Path_10;
        
        #line default
        #line hidden
        
        
        #line 35 "..\..\..\Controls\batteryRed.xaml"
        internal System.Windows.Shapes.Path Path_11;
        
        #line default
        #line hidden
        
        
        #line 36 "..\..\..\Controls\batteryRed.xaml"
        internal System.Windows.Shapes.Ellipse Ellipse_12;
        
        #line default
        #line hidden
        
        
        #line 37 "..\..\..\Controls\batteryRed.xaml"
        internal System.Windows.Shapes.Path Path_8;
        
        #line default
        #line hidden
        
        
        #line 38 "..\..\..\Controls\batteryRed.xaml"
        internal System.Windows.Shapes.Path Path_9;
        
        #line default
        #line hidden
        
        
        #line 40 "..\..\..\Controls\batteryRed.xaml"
        internal System.Windows.Controls.Canvas Layer_4;
        
        #line default
        #line hidden
        
        
        #line 41 "..\..\..\Controls\batteryRed.xaml"
        internal System.Windows.Shapes.Path Path_13;
        
        #line default
        #line hidden
        
        
        #line 42 "..\..\..\Controls\batteryRed.xaml"
        internal System.Windows.Shapes.Path Path_14;
        
        #line default
        #line hidden
        
        
        #line 43 "..\..\..\Controls\batteryRed.xaml"
        internal System.Windows.Shapes.Path Path_15;
        
        #line default
        #line hidden
        
        
        #line 44 "..\..\..\Controls\batteryRed.xaml"
        internal System.Windows.Shapes.Path Path_16;
        
        #line default
        #line hidden
        
        
        #line 45 "..\..\..\Controls\batteryRed.xaml"
        internal System.Windows.Shapes.Path Path_17;
        
        #line default
        #line hidden
        
        
        #line 47 "..\..\..\Controls\batteryRed.xaml"
        internal System.Windows.Controls.Canvas Layer_1_Copy1;
        
        #line default
        #line hidden
        
        
        #line 52 "..\..\..\Controls\batteryRed.xaml"
        internal System.Windows.Shapes.Ellipse Ellipse_3;
        
        #line default
        #line hidden
        
        
        #line 53 "..\..\..\Controls\batteryRed.xaml"
        internal System.Windows.Shapes.Path Path_4;
        
        #line default
        #line hidden
        
        
        #line 54 "..\..\..\Controls\batteryRed.xaml"
        internal System.Windows.Shapes.Path Path_5;
        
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
            System.Uri resourceLocater = new System.Uri("/PRITEVEL;component/controls/batteryred.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\Controls\batteryRed.xaml"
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
            this.Layer_2 = ((System.Windows.Controls.Canvas)(target));
            return;
            case 2:
            this.Ellipse_0 = ((System.Windows.Shapes.Ellipse)(target));
            return;
            case 3:
            this.Path = ((System.Windows.Shapes.Path)(target));
            return;
            case 4:
            this.Ellipse_1 = ((System.Windows.Shapes.Ellipse)(target));
            return;
            case 5:
            this.Path_2 = ((System.Windows.Shapes.Path)(target));
            return;
            case 6:
            this.Layer_1 = ((System.Windows.Controls.Canvas)(target));
            return;
            case 7:
            this.Ellipse_6 = ((System.Windows.Shapes.Ellipse)(target));
            return;
            case 8:
            this.Path_7 = ((System.Windows.Shapes.Path)(target));
            return;
            case 9:
            this.Path_10 = ((System.Windows.Shapes.Path)(target));
            return;
            case 10:
            this.Path_11 = ((System.Windows.Shapes.Path)(target));
            return;
            case 11:
            this.Ellipse_12 = ((System.Windows.Shapes.Ellipse)(target));
            return;
            case 12:
            this.Path_8 = ((System.Windows.Shapes.Path)(target));
            return;
            case 13:
            this.Path_9 = ((System.Windows.Shapes.Path)(target));
            return;
            case 14:
            this.Layer_4 = ((System.Windows.Controls.Canvas)(target));
            return;
            case 15:
            this.Path_13 = ((System.Windows.Shapes.Path)(target));
            return;
            case 16:
            this.Path_14 = ((System.Windows.Shapes.Path)(target));
            return;
            case 17:
            this.Path_15 = ((System.Windows.Shapes.Path)(target));
            return;
            case 18:
            this.Path_16 = ((System.Windows.Shapes.Path)(target));
            return;
            case 19:
            this.Path_17 = ((System.Windows.Shapes.Path)(target));
            return;
            case 20:
            this.Layer_1_Copy1 = ((System.Windows.Controls.Canvas)(target));
            return;
            case 21:
            this.Ellipse_3 = ((System.Windows.Shapes.Ellipse)(target));
            return;
            case 22:
            this.Path_4 = ((System.Windows.Shapes.Path)(target));
            return;
            case 23:
            this.Path_5 = ((System.Windows.Shapes.Path)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
