using Xamarin.Forms;

namespace Elnera.Views
{
    /// <summary>
    /// A master-detail main page; Book.DownloadBook pushes onto its Detail.
    /// </summary>
    public class MainPage : MasterDetailPage
    {
    }
}
