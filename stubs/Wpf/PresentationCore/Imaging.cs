// Stand-in for WPF's PresentationCore (System.Windows.Media.Imaging.BitmapImage), which Mono lacks; beside the host
// and the tests: the picture is not decoded, the image keeps where it comes from.
namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }
    }
}
