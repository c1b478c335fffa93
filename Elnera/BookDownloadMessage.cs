/*
 * A plain holder for one Book, the book a download request refers to.
 */
using Xamarin.Forms;

namespace Elnera
{
    public class BookDownloadMessage
    {

        public BookDownloadMessage()
        {
        }

        public Book BookToDownload { get; set; }
    }
}
