/*
 * Starts a book's zip download on a thread-pool task unless the platform save service already
 * reports the file as downloaded. The URL joins the reader base URL, a library path, the ISBN, and
 * the title plus ".zip".
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Xamarin.Forms;

namespace Elnera
{
    public class BookDownloadTask
    {
        public BookDownloadTask()
        {
        }
        public async Task RunDownloader(CancellationToken token, Book bookToDownload)
        {
            // The token only stops the task from starting; once the body is running, it does not
            // check the token.
            await Task.Run(async () =>
            {
                var isDownloaded = DependencyService.Get<ISaveAndLoad>().IsDownloaded(bookToDownload.Title + ".zip");
                if (!isDownloaded)
                {
                    var urlToDownload = new Uri(Constants.ReaderBaseUrl + "/contents/files/PublicLibrary/" + bookToDownload.ISBN + "/" + bookToDownload.Title + ".zip");
                    DependencyService.Get<ISaveAndLoad>().DownLoadFile(bookToDownload.Title + ".zip",urlToDownload.AbsoluteUri, bookToDownload.ISBN);
                }

            }, token);
        }
    }
}
