/*
 * Fetches files over HTTP against the reader base address in two ways. CreateDownloadTask buffers
 * the whole body and returns its bytes, logging and rethrowing any error.
 * CreateDownloadTaskWithProgress streams the body in 4096-byte reads and reports the running byte
 * count through DownloadBytesProgress after each read. It returns only the number of bytes
 * received, and it logs and swallows errors, so a failed download returns the count reached so
 * far.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Elnera
{
    public class DownloadHelper
    {
        // Just download the full thing at once
        public static async Task<byte[]> CreateDownloadTask(string urlToDownload)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    // Relative URLs resolve against ReaderBaseUrl; an absolute URL ignores this
                    // base.
                    client.BaseAddress = new Uri(Constants.ReaderBaseUrl);
                    client.DefaultRequestHeaders.Accept.Clear();
                    return await client.GetByteArrayAsync(urlToDownload);
                }
            }
            catch (Exception ee)
            {
                Debug.WriteLine(ee.Message);
                throw;
            }
        }

        public static async Task<int> CreateDownloadTaskWithProgress(string urlToDownload, IProgress<DownloadBytesProgress> progessReporter)
        {
            var receivedBytes = 0;
            var totalBytes = 0;
            using (var client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Constants.ReaderBaseUrl);
                    // ResponseHeadersRead returns as soon as the headers arrive, so the body can
                    // be read and reported in chunks instead of being buffered first.
                    using (var response = await client.GetAsync(urlToDownload, HttpCompletionOption.ResponseHeadersRead))
                    {
                        response.EnsureSuccessStatusCode();
                        using (var stream = await response.Content.ReadAsStreamAsync())
                        {
                            var buffer = new byte[4096];
                            // A missing Content-Length gives a total of 0. A length above the int
                            // range makes this conversion throw, and the catch below absorbs that.
                            totalBytes = Convert.ToInt32(response.Content.Headers.ContentLength ?? 0);
                            for (;;)
                            {
                                var bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length);
                                // A read of zero bytes marks the end of the stream.
                                if (bytesRead == 0)
                                {
                                    await Task.Yield();
                                    break;
                                }

                                receivedBytes += bytesRead;
                                if (progessReporter != null)
                                {
                                    var downloadProgress = new DownloadBytesProgress(urlToDownload, receivedBytes, totalBytes);
                                    progessReporter.Report(downloadProgress);
                                }
                            }
                        }
                    }
                }
                catch (Exception e2)
                {
                    Debug.WriteLine(e2.Message);
                }
                return receivedBytes;
            }
        }
    }

    public class DownloadBytesProgress
    {
        public DownloadBytesProgress(string fileName,int bytesReceived, int totalBytes)
        {
            Filename = fileName;
            BytesReceived = bytesReceived;
            TotalBytes = totalBytes;
        }

        public int TotalBytes { get; private set; }
        public int BytesReceived { get; private set; }
        /// <summary>
        /// This is a fraction from 0 to 1, not a percentage: 2048 of 8192 bytes gives 0.25. With an
        /// unknown total of 0, the float division yields NaN or infinity instead of throwing.
        /// </summary>
        public float PercentComplete => (float)BytesReceived / TotalBytes;

        public string Filename { get; private set; }
        public bool IsFinished { get { return (BytesReceived == TotalBytes); } }

    }
}
