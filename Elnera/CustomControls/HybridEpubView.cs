using Xamarin.Forms;

namespace Elnera.CustomControls
{
    /// <summary>
    /// The reader view that each platform draws; Uri names a file in BookFolder.
    /// </summary>
    public class HybridEpubView : View
    {
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(nameof(Uri), typeof(string), typeof(HybridEpubView), null);

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        public void Cleanup()
        {
        }
    }
}
