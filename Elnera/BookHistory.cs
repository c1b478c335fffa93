/*
 * One entry in the bookhistory.txt list: the requested ISBN, the file type and the local download
 * time.
 */
using System;

namespace Elnera
{
    public class BookHistory
    {
        public BookHistory()
        {

        }

        public string ISBN { get; set; }
        public string FileExt { get; set; }
        public DateTime DownloadDateTime { get; set; }
    }
}
