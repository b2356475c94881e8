// Stand-in for WPF's PresentationFramework (Thickness), which Mono lacks, beside the host and the tests.
namespace System.Windows
{
    /// <summary>The four widths of a frame around a rectangle.</summary>
    public struct Thickness
    {
        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }
}
