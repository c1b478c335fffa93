/*
 * Fixed base addresses. ReaderBaseUrl has no trailing slash, so callers append paths that start
 * with one.
 */
namespace Elnera
{
    public class Constants
    {
        public const string BaseURL = "https://www.bookstore.example/";
        public const string BaseURLFB = "https://bookstore.example/";
        public const string ReaderBaseUrl = "https://reader.bookstore.example";
    }
}
