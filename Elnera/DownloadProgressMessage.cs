/*
 * Pairs a book's ISBN with a progress value carried as text.
 */
using System;

namespace Elnera
{
    public class DownloadProgressMessage
    {
        public string ISBN { get; set; }

        public string Progress { get; set; }
    }
}
