// Replacement for Xam.Plugins.DownloadManager (not served here): downloads over HTTP in the background
// to the path that PathNameForDownloadedFile names, reporting status and byte counts as they change.
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Plugin.DownloadManager.Abstractions;

namespace Plugin.DownloadManager.Abstractions
{
    public enum DownloadFileStatus { INITIALIZED, PAUSED, PENDING, RUNNING, COMPLETED, CANCELED, FAILED }

    public interface IDownloadFile : INotifyPropertyChanged
    {
        string Url { get; }
        DownloadFileStatus Status { get; }
        float TotalBytesExpected { get; }
        float TotalBytesWritten { get; }
    }

    public interface IDownloadManager
    {
        event NotifyCollectionChangedEventHandler CollectionChanged;
        Func<IDownloadFile, string> PathNameForDownloadedFile { get; set; }
        IDownloadFile CreateDownloadFile(string url);
        void Start(IDownloadFile file, bool mobileNetworkAllowed = true);
        void Abort(IDownloadFile file);
    }
}

namespace Plugin.DownloadManager
{
    public static class CrossDownloadManager
    {
        public static IDownloadManager Current { get; } = new HttpDownloadManager();
    }

    class DownloadFile : IDownloadFile
    {
        DownloadFileStatus status = DownloadFileStatus.INITIALIZED;
        float totalBytesExpected, totalBytesWritten;

        public DownloadFile(string url) { Url = url; }

        public event PropertyChangedEventHandler PropertyChanged;
        public string Url { get; }
        public CancellationTokenSource Cancellation { get; } = new CancellationTokenSource();

        public DownloadFileStatus Status
        {
            get { return status; }
            set { status = value; Changed(nameof(Status)); }
        }

        public float TotalBytesExpected
        {
            get { return totalBytesExpected; }
            set { totalBytesExpected = value; Changed(nameof(TotalBytesExpected)); }
        }

        public float TotalBytesWritten
        {
            get { return totalBytesWritten; }
            set { totalBytesWritten = value; Changed(nameof(TotalBytesWritten)); }
        }

        void Changed(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    class HttpDownloadManager : IDownloadManager
    {
        static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// The real IDownloadManager also exposes a Queue of files, which this stub lacks.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public Func<IDownloadFile, string> PathNameForDownloadedFile { get; set; }

        public IDownloadFile CreateDownloadFile(string url) => new DownloadFile(url);

        /// <summary>
        /// The mobileNetworkAllowed flag is ignored here, whereas the real plugin restricts the
        /// download to non-mobile networks when it is false.
        /// </summary>
        public void Start(IDownloadFile file, bool mobileNetworkAllowed = true)
        {
            var download = (DownloadFile)file;
            var destination = PathNameForDownloadedFile?.Invoke(file)
                ?? Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(file.Url).LocalPath));
            download.Status = DownloadFileStatus.PENDING;
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, file));
            Task.Run(() => Download(download, destination));
        }

        public void Abort(IDownloadFile file)
        {
            ((DownloadFile)file).Cancellation.Cancel();
        }

        async Task Download(DownloadFile file, string destination)
        {
            // The file is written beside its destination and moved there once complete.
            var partial = destination + ".part";
            try
            {
                using (var response = await client.GetAsync(file.Url, HttpCompletionOption.ResponseHeadersRead, file.Cancellation.Token))
                {
                    response.EnsureSuccessStatusCode();
                    file.TotalBytesExpected = response.Content.Headers.ContentLength ?? 0;
                    file.Status = DownloadFileStatus.RUNNING;
                    using (var input = await response.Content.ReadAsStreamAsync())
                    using (var output = File.Create(partial))
                    {
                        var buffer = new byte[8192];
                        int read;
                        while ((read = await input.ReadAsync(buffer, 0, buffer.Length, file.Cancellation.Token)) > 0)
                        {
                            await output.WriteAsync(buffer, 0, read);
                            file.TotalBytesWritten += read;
                        }
                    }
                }
                File.Copy(partial, destination, true);
                File.Delete(partial);
                file.Status = DownloadFileStatus.COMPLETED;
            }
            catch (Exception e)
            {
                File.Delete(partial);
                file.Status = e is OperationCanceledException && file.Cancellation.IsCancellationRequested
                    ? DownloadFileStatus.CANCELED : DownloadFileStatus.FAILED;
            }
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, file));
        }
    }
}
