// Stand-in for WPF's PresentationFramework (Application), which Mono lacks; only for the tests.
namespace System.Windows
{
    /// <summary>The running program. No message loop runs here, so shutting down only ends Current.</summary>
    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public void Shutdown()
        {
            Current = null;
        }
    }
}
