// Stand-in for WPF's PresentationCore (UIElement), which Mono lacks, beside the host and the tests.
namespace System.Windows
{
    /// <summary>An element without a screen: nothing takes the focus.</summary>
    public class UIElement
    {
        public bool Focus()
        {
            return false;
        }
    }
}
