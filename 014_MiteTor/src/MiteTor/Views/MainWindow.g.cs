#pragma warning disable 1591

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
