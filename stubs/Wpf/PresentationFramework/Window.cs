// Stand-in for WPF's PresentationFramework (Window, WindowState), which Mono lacks, beside the host and the tests.
namespace System.Windows
{
    public enum WindowState
    {
        Normal,
        Minimized,
        Maximized
    }

    /// <summary>A window without a screen: it keeps its state only.</summary>
    public class Window : FrameworkElement
    {
        /// <summary>A window made while the program runs is listed in its Windows.</summary>
        public Window()
        {
            Application.Current?.Windows.Add(this);
        }

        public double Left { get; set; }

        public double Top { get; set; }

        public WindowState WindowState { get; set; }

        /// <summary>Nothing is on screen, so closing has nothing to do.</summary>
        public void Close()
        {
        }

        /// <summary>There is no screen to show a dialog on: showing one fails.</summary>
        public bool? ShowDialog() => throw new NotSupportedException("WPF windows cannot be shown here");
    }
}
