/*
 * One store purchase. GetBooks treats ProductId as the ISBN, Name as the title and zip name, and
 * FullImage as HTML containing a link.
 */
namespace Elnera
{
    public class PurchaseBookDetails
    {
        public string BookId { get; set; }
        public string ProductId { get; set; }   // ISBN
        public string Sku { get; set; }
        public string Name { get; set; }
        public string QtyOrdered { get; set; }
        public string FullImage { get; set; }
        public string Author { get; set; }
    }
}
