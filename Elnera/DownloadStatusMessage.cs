/*
 * Pairs a book's ISBN with a status value carried as text.
 */
namespace Elnera
{
    public class DownloadStatusMessage
    {
        public string ISBN { get; set; }
        public string status { get; set; }
    }
}
