/*
 * Android side of ISaveAndLoad, registered with DependencyService by the assembly attribute below.
 * Book files sit in a BookFolder directory under the Personal folder, which BookFolder creates if
 * needed on every call. DownLoadFile records each download's full destination in a static map, and
 * the static constructor points the download manager's path callback at that map. Status and
 * progress changes of each download are sent through MessagingCenter on the main thread, tagged
 * with the book's ISBN.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Xamarin.Forms;

[assembly: Dependency(typeof(Elnera.Droid.SaveAndLoad))]
namespace Elnera.Droid
{
    /// <summary>
    /// The app's files on the device: all book files live in BookFolder under the app's files folder.
    /// </summary>
    public class SaveAndLoad : ISaveAndLoad
    {
        /// <summary>
        /// Maps each download to its full destination path; a file not started through DownLoadFile
        /// has no entry, so the path callback would throw KeyNotFoundException for it.
        /// </summary>
        static readonly ConcurrentDictionary<IDownloadFile, string> destinations = new ConcurrentDictionary<IDownloadFile, string>();

        static SaveAndLoad()
        {
            // A static constructor runs once per process, so the shared manager gets this callback
            // once, before any SaveAndLoad is used.
            CrossDownloadManager.Current.PathNameForDownloadedFile = file => destinations[file];
        }

        public string GetRootPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        public string GetAppFolderPath()
        {
            return GetRootPath();
        }

        string BookFolder()
        {
            // CreateDirectory succeeds on an existing folder too, so callers never need to check
            // for BookFolder first.
            return Directory.CreateDirectory(Path.Combine(GetRootPath(), "BookFolder")).FullName;
        }

        /// <summary>
        /// A file being downloaded is written beside its name until complete, so it does not count.
        /// </summary>
        public bool IsDownloaded(string fileName)
        {
            // Looks for the name exactly as given; unlike the book methods below, no ".zip" is
            // appended.
            return File.Exists(Path.Combine(BookFolder(), fileName));
        }

        /// <summary>
        /// Starts the download and reports its status and progress to the gallery as they change.
        /// </summary>
        public bool DownLoadFile(string fileName, string url, string isbn)
        {
            var downloader = new Downloader();
            downloader.InitializeDownload(url);
            var file = downloader.File;
            // The destination is recorded before the download starts, so the path callback can
            // find it when the manager asks where to write.
            destinations[file] = Path.Combine(BookFolder(), fileName);
            file.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(IDownloadFile.Status))
                {
                    var message = new DownloadStatusMessage { ISBN = isbn, status = file.Status.ToString() };
                    Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(message, "DownloadStatusMessage"));
                }
                else if (e.PropertyName == nameof(IDownloadFile.TotalBytesWritten) && file.TotalBytesExpected > 0)
                {
                    // Integer percent, truncated: 2,500,000 of 10,000,000 bytes gives 25 and
                    // "25%", 1,999 of 10,000 gives 19.99 and "19%"; the check on
                    // TotalBytesExpected skips this when the length is zero or unknown.
                    var message = new DownloadProgressMessage { ISBN = isbn, Progress = (int)(100 * file.TotalBytesWritten / file.TotalBytesExpected) + "%" };
                    Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(message, "DownloadProgressMessage"));
                }
            };
            downloader.StartDownloading(true);
            // Only tells whether the final file exists at this moment; a download still running
            // has not reached that path yet.
            return IsDownloaded(fileName);
        }

        public void DeleteAllEpubs()
        {
            // Only .epub files are removed; the ".zip" books that the methods below read and write
            // stay.
            foreach (var epub in Directory.GetFiles(BookFolder(), "*.epub"))
            {
                File.Delete(epub);
            }
        }

        public void DeleteEncryptedEBook(string title)
        {
            File.Delete(Path.Combine(BookFolder(), title + ".zip"));
        }

        public void SaveDecryptedFile(string fileName, byte[] bytes)
        {
            // Overwrites any earlier copy; the name gets ".zip", the same way DeleteEncryptedEBook
            // and GetEPUBFileByte build it.
            File.WriteAllBytes(Path.Combine(BookFolder(), fileName + ".zip"), bytes);
        }

        public byte[] GetEPUBFileByte(string title)
        {
            var path = Path.Combine(BookFolder(), title + ".zip");
            // A missing book gives null rather than an exception.
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        /// <summary>
        /// Made once on the device's first start and kept in the app's files folder.
        /// </summary>
        public string GetDeviceID()
        {
            // Kept under the root path, not BookFolder, so DeleteAllEpubs never touches it.
            var path = Path.Combine(GetRootPath(), "device.id");
            if (!File.Exists(path))
            {
                // The "N" format is 32 hex digits with no hyphens; written only when absent, so
                // later calls read back the same ID.
                File.WriteAllText(path, Guid.NewGuid().ToString("N"));
            }
            return File.ReadAllText(path);
        }
    }
}
