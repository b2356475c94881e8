namespace MiteTor.Views {
    
    
    /// <summary>
    /// ColorPickerWindow
    /// </summary>
    public partial class ColorPickerWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        
        internal MiteTor.Views.ColorPickerWindow window;
        
        
        internal System.Windows.Controls.WrapPanel wrapPanelMain;
        
        
        internal System.Windows.Controls.WrapPanel wrapPanel;
        
        
        internal System.Windows.Controls.Border wrapPanelShow;
        
        
        internal System.Windows.Controls.Button AcceptButton;
        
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
            
            #line 8 "..\..\..\..\..\Views\ColorPickerWindow.xaml"
            System.Windows.Application.LoadComponent(this, new System.Uri("/MiteTor;component/views/colorpickerwindow.xaml", System.UriKind.Relative));
            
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
            this.window = ((MiteTor.Views.ColorPickerWindow)(target));
            
            #line 10 "..\..\..\..\..\Views\ColorPickerWindow.xaml"
            this.window.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.ChooseColor_OnMouseDown);
            
            #line default
            #line hidden
            
            #line 10 "..\..\..\..\..\Views\ColorPickerWindow.xaml"
            this.window.Closed += new System.EventHandler(this.ChooseColor_OnClosed);
            
            #line default
            #line hidden
            return;
            case 2:
            
            #line 12 "..\..\..\..\..\Views\ColorPickerWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.CloseButton_OnClick);
            
            #line default
            #line hidden
            return;
            case 3:
            this.wrapPanelMain = ((System.Windows.Controls.WrapPanel)(target));
            return;
            case 4:
            this.wrapPanel = ((System.Windows.Controls.WrapPanel)(target));
            return;
            case 5:
            this.wrapPanelShow = ((System.Windows.Controls.Border)(target));
            return;
            case 6:
            this.AcceptButton = ((System.Windows.Controls.Button)(target));
            
            #line 46 "..\..\..\..\..\Views\ColorPickerWindow.xaml"
            this.AcceptButton.Click += new System.Windows.RoutedEventHandler(this.Accept_Click);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}
