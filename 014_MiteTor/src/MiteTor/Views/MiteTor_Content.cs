#pragma warning disable 1591

namespace MiteTor.Views {
    
    /// <summary>
    /// ColorPickerWindow
    /// </summary>
    public partial class ColorPickerWindow : 
    System.Windows.Window
    {
    }
}

namespace MiteTor {
    
    /// <summary>
    /// App
    /// </summary>
    public partial class App : 
    System.Windows.Application
    {
    }
}

namespace MiteTor.Views {
    
    /// <summary>
    /// MainWindowView
    /// </summary>
    public partial class MainWindowView : 
    System.Windows.Window
    {
    }
}

#pragma warning restore 1591
