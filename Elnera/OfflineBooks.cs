/*
 * JSON wrapper for offlineBooks.txt, holding the gallery's saved Book list.
 */
using System.Collections.Generic;

namespace Elnera
{
    public class OfflineBooks
    {
        public OfflineBooks()
        { }

        public List<Book> Books { get; set; }
    }
}
