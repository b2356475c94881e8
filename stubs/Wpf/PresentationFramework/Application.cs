// Stand-in for WPF's PresentationFramework (Application), which Mono lacks, beside the host and the tests.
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

        /// <summary>The program's windows (each one made while it runs).</summary>
        public WindowCollection Windows { get; } = new WindowCollection();

        /// <summary>
        /// Mono has no reader for WPF's compiled XAML (BAML): the component keeps only what its
        /// constructor sets; what its XAML sets (DataContext, named elements, handlers) stays unset.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
        }

        public void Shutdown()
        {
            Current = null;
        }
    }
}
