// Stand-in for WPF's PresentationFramework (Application, WindowState), which Mono lacks; only for the tests.
namespace System.Windows
{
    /// <summary>The running program, without a message loop.</summary>
    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }
    }

    public enum WindowState
    {
        Normal,
        Minimized,
        Maximized
    }
}
