// Stand-in for WPF's PresentationFramework (System.Windows.StartupEventArgs), which Mono lacks, beside the host and the tests.
namespace System.Windows
{
    /// <summary>Arguments of Application.Startup (the handler's signature names the type).</summary>
    public class StartupEventArgs : EventArgs
    {
    }
}
