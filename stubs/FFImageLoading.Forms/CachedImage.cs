// Replacement for Xamarin.FFImageLoading.Forms (not served here): an Image that takes the
// placeholder and downsampling settings the XAML sets.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public ImageSource LoadingPlaceholder { get; set; }
        public ImageSource ErrorPlaceholder { get; set; }
        public bool DownsampleUseDipUnits { get; set; }
        public bool DownsampleToViewSize { get; set; }
    }
}
