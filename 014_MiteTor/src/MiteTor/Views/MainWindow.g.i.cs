namespace MiteTor.Views {
    
    
    /// <summary>
    /// MainWindowView
    /// </summary>
    public partial class MainWindowView : System.Windows.Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        internal MainWindowView Window;
        
        internal System.Windows.Controls.TabControl TabControl;
        
        internal System.Windows.Controls.TextBox PositText;
        
        internal System.Windows.Controls.TextBox InstallHeight;
        
        internal System.Windows.Controls.TextBox CableHeight;
        
        internal System.Windows.Controls.TextBox Reserve;
        
        internal System.Windows.Controls.TextBox Angle;
        
        internal System.Windows.Controls.TextBox Compression;
        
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
            
            #line 8 "..\..\..\..\..\Views\MainWindow.xaml"
            System.Windows.Application.LoadComponent(this, new System.Uri("/MiteTor;component/views/mainwindow.xaml", System.UriKind.Relative));
            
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
            this.Window = ((MiteTor.Views.MainWindowView)(target));
            
            #line 9 "..\..\..\..\..\Views\MainWindow.xaml"
            this.Window.Activated += new System.EventHandler(this.MainWindowView_OnActivated);
            
            #line default
            #line hidden
            
            #line 9 "..\..\..\..\..\Views\MainWindow.xaml"
            this.Window.Closed += new System.EventHandler(this.MainWindowView_OnClosed);
            
            #line default
            #line hidden
            
            #line 9 "..\..\..\..\..\Views\MainWindow.xaml"
            this.Window.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnMouseDown);
            
            #line default
            #line hidden
            return;
            case 2:
            this.TabControl = ((System.Windows.Controls.TabControl)(target));
            
            #line 91 "..\..\..\..\..\Views\MainWindow.xaml"
            this.TabControl.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.TabControl_OnSelectionChanged);
            
            #line default
            #line hidden
            return;
            case 3:
            this.PositText = ((System.Windows.Controls.TextBox)(target));
            
            #line 214 "..\..\..\..\..\Views\MainWindow.xaml"
            this.PositText.LostFocus += new System.Windows.RoutedEventHandler(this.PositTextLostFocusHandler);
            
            #line default
            #line hidden
            return;
            case 4:
            this.InstallHeight = ((System.Windows.Controls.TextBox)(target));
            
            #line 232 "..\..\..\..\..\Views\MainWindow.xaml"
            this.InstallHeight.LostFocus += new System.Windows.RoutedEventHandler(this.InstallHeightLostFocusHandler);
            
            #line default
            #line hidden
            return;
            case 5:
            this.CableHeight = ((System.Windows.Controls.TextBox)(target));
            
            #line 250 "..\..\..\..\..\Views\MainWindow.xaml"
            this.CableHeight.LostFocus += new System.Windows.RoutedEventHandler(this.CableHeightLostFocusHandler);
            
            #line default
            #line hidden
            return;
            case 6:
            this.Reserve = ((System.Windows.Controls.TextBox)(target));
            
            #line 268 "..\..\..\..\..\Views\MainWindow.xaml"
            this.Reserve.LostFocus += new System.Windows.RoutedEventHandler(this.ReserveLostFocusHandler);
            
            #line default
            #line hidden
            return;
            case 8:
            
            #line 127 "..\..\..\..\..\Views\MainWindow.xaml"
            ((System.Windows.Controls.ScrollViewer)(target)).PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(this.UIElement_OnPreviewMouseWheel);
            
            #line default
            #line hidden
            return;
            case 9:
            this.Angle = ((System.Windows.Controls.TextBox)(target));
            
            #line 321 "..\..\..\..\..\Views\MainWindow.xaml"
            this.Angle.LostFocus += new System.Windows.RoutedEventHandler(this.AngleChangeLostFocusHandler);
            
            #line default
            #line hidden
            return;
            case 10:
            this.Compression = ((System.Windows.Controls.TextBox)(target));
            
            #line 369 "..\..\..\..\..\Views\MainWindow.xaml"
            this.Compression.LostFocus += new System.Windows.RoutedEventHandler(this.CompressionChangeLostFocusHandler);
            
            #line default
            #line hidden
            return;
            case 11:
            
            #line 474 "..\..\..\..\..\Views\MainWindow.xaml"
            ((System.Windows.Controls.TextBox)(target)).TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.BackupIntervalMinutesTextChanged);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
            if (connectionId == 7)
            {
            
            #line 156 "..\..\..\..\..\Views\MainWindow.xaml"
            ((System.Windows.Controls.TextBox)(target)).LostFocus += new System.Windows.RoutedEventHandler(this.LineNameLostFocus);
            
            #line default
            #line hidden
            }
        }
    }
}
