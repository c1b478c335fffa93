using Elnera.CustomControls;
using Xamarin.Forms;

namespace Elnera.Views
{
    /// <summary>
    /// Shows one book: its decrypted copy in a HybridEpubView.
    /// </summary>
    public class HybridEpubViewPage : ContentPage
    {
        public HybridEpubViewPage(string title, string vendorKey)
        {
            Title = title;
            BindingContext = new EpubViewModel(title, vendorKey);
            var epubView = new HybridEpubView();
            epubView.SetBinding(HybridEpubView.UriProperty, "sURL");
            Content = epubView;
        }
    }
}
