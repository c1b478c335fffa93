/*
 * Wraps the cross-platform download manager around a single file. InitializeDownload must run
 * first to create File. StartDownloading and AbortDownloading then act on that file, and
 * IsDownloading maps its status to a yes or no.
 */
using System;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;

namespace Elnera
{
    public class Downloader
    {
        public Downloader()
        {
            CrossDownloadManager.Current.CollectionChanged += (sender, e) =>
            {
            };
        }
        public IDownloadFile File;
        public void InitializeDownload(string downloadFilePath)
        {
           File = CrossDownloadManager.Current.CreateDownloadFile(downloadFilePath);
        }
        public void StartDownloading(bool mobileNetworkAllowed)
        {
            try
            {
                // Any exception from starting is discarded, so a failed start shows only through
                // the file's status.
                CrossDownloadManager.Current.Start(File, mobileNetworkAllowed);
            }
            catch (Exception)
            {
            }
        }
        public void AbortDownloading()
        {
            CrossDownloadManager.Current.Abort(File);
        }

        public bool IsDownloading()
        {
            // Before InitializeDownload there is no file, and that counts as not downloading.
            if (File == null) return false;
            switch (File.Status)

            {
                case DownloadFileStatus.INITIALIZED:
                // A paused download still counts as in progress.
                case DownloadFileStatus.PAUSED:
                case DownloadFileStatus.PENDING:
                case DownloadFileStatus.RUNNING:
                    return true;

                case DownloadFileStatus.COMPLETED:
                case DownloadFileStatus.CANCELED:
                case DownloadFileStatus.FAILED:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
