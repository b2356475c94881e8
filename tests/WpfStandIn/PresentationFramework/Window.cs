// Stand-in for WPF's PresentationFramework (Window, WindowState), which Mono lacks; only for the tests.
namespace System.Windows
{
    public enum WindowState
    {
        Normal,
        Minimized,
        Maximized
    }

    /// <summary>A window without a screen: it keeps its state only.</summary>
    public class Window
    {
        public WindowState WindowState { get; set; }

        /// <summary>Nothing is on screen, so closing has nothing to do.</summary>
        public void Close()
        {
        }
    }
}
