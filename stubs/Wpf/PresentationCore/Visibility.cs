// Stand-in for WPF's PresentationCore (System.Windows.Visibility), which Mono lacks, beside the host and the tests.
namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Hidden,
        Collapsed
    }
}
