/*
 * Builds the list of books shown in the gallery. The constructor loads it synchronously. Online,
 * it asks the store for the user's purchases, fetches each book's details and rewrites
 * offlineBooks.txt. Offline, it reads that file back instead. An empty or missing list leaves
 * Books unset and shows ErrorMessage. RefreshCommand repeats the online fetch and replaces Books.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Elnera.ViewModels;
using Newtonsoft.Json;
using PCLStorage;
using Plugin.Connectivity;
using Xamarin.Forms;
using static Elnera.App;

namespace Elnera
{
    public class GalleryViewModel : BaseViewModel
    {
        /// <summary>
        /// A static flag shared by all instances. EpubViewModel sets it around decryption.
        /// </summary>
        public static bool isDecrypting;

        //Variables
        private bool isBusy = false;
        private bool _isRefreshing;
        readonly string baseUrl = Constants.BaseURL;
        readonly string readerBaseUrl = Constants.ReaderBaseUrl;


        //Properties
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        public bool IsVisibleNoBook { get; set; }

        public string ErrorMessage { get; set; }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }

        public ObservableCollection<ItemModel> Items { get; set; }
        public ObservableCollection<Book> Books { get; set; }

        public GalleryViewModel()
        {
            // Assigning the field directly means no IsBusy change event is raised during
            // construction.
            isBusy = true;
            List<Book> _booklist = new List<Book>();

            // The can-execute predicate reads IsBusy.
            LogoutCommand = new Command(
               ExecuteLogoutCommand,
               () => { return !IsBusy; });

            if (!CrossConnectivity.Current.IsConnected)
            {
                // process to display saved books
                string folderPath = DependencyService.Get<ISaveAndLoad>().GetAppFolderPath();
                IFolder rootFolder = FileSystem.Current.GetFolderFromPathAsync(folderPath).Result;
                IFolder folder = Task.Run(() => rootFolder.CreateFolderAsync("BookFolder", CreationCollisionOption.OpenIfExists)).Result;
                var checkExist = Task.Run(() => folder.CheckExistsAsync("offlineBooks.txt")).Result;

                if (checkExist == ExistenceCheckResult.FileExists)
                {
                    var file = Task.Run(() => folder.GetFileAsync("offlineBooks.txt")).Result;
                    // The file holds an OfflineBooks wrapper written by
                    // SaveBooksforOfflineReading, and only its Books list is used.
                    _booklist = JsonConvert.DeserializeObject<OfflineBooks>(PCLStorage.FileExtensions.ReadAllTextAsync(file).Result).Books;
                }
                else if (checkExist == ExistenceCheckResult.NotFound)
                {
                    // A missing file gives null. Any other existence result keeps the empty list.
                    // Both cases lead to the same "no books" message below.
                    _booklist = null;
                }
            }
            else
            {
                _booklist = GetBooks();
                // A list the shop could not give leaves the saved one as it is.
                if (_booklist != null)
                {
                    // This method is async void, so the constructor goes on without waiting for
                    // the file write.
                    SaveBooksforOfflineReading(_booklist);
                }
            }

            // Both a null list and an empty list show the same message, and in both cases Books is
            // left unassigned.
            if (_booklist != null)
            {
                if (_booklist.Count > 0)
                {

                    Books = new ObservableCollection<Book>();
                    _booklist.ForEach(book => Books.Add(book));
                    ErrorMessage = string.Empty;
                    IsVisibleNoBook = false;

                }
                else
                {
                    ErrorMessage = "You don't have any downloaded books. Visit " + baseUrl + " to download books.";
                    IsVisibleNoBook = true;
                }
            }
            else
            {
                ErrorMessage = "You don't have any downloaded books. Visit " + baseUrl + " to download books.";
                IsVisibleNoBook = true;
            }

            isBusy = false;
        }

        /// <summary>
        /// Returns null only when the purchase lookup fails. A successful lookup returns a list,
        /// which may be empty, and books whose detail request fails are skipped. The Properties
        /// indexer needs a "Useremail" entry, or it throws.
        /// </summary>
        public List<Book> GetBooks()
        {
            List<Book> bookList = new List<Book>();

            // Books puchased from Elnera site are considered
            List<PurchaseBookDetails> pBookDetails = new List<PurchaseBookDetails>();
            string txtEmail = Convert.ToString(Application.Current.Properties["Useremail"]);

            // Get Ebooks from Elnera Store
            string webServ_String = "https://www.bookstore.example/api/v2/get-ebooks-by-email?mail=" + WebUtility.UrlEncode(txtEmail);
            var client = new HttpClient();
            var response = Task.Run(() => client.GetAsync(webServ_String)).Result;
            if (response != null)
            {
                //de-serialize the JSON string  
                pBookDetails = response.IsSuccessStatusCode ? JsonConvert.DeserializeObject<List<PurchaseBookDetails>>(response.Content.ReadAsStringAsync().Result) : null;
            }

            if (pBookDetails != null)
            {
                foreach (PurchaseBookDetails prdDetail in pBookDetails)
                {
                    // web string to retrive Book details from server
                    BookDetail _book = new BookDetail();
                    string webService_String = "https://reader.bookstore.example/api/Bdetails/GetBookByIsbn?_isbn=" + prdDetail.ProductId;
                    var httpclient = new HttpClient();
                    var httpresponse = Task.Run(() => httpclient.GetAsync(webService_String)).Result;
                    if (httpresponse != null)
                    {
                        //de-serialize the JSON string  
                        _book = httpresponse.IsSuccessStatusCode ? JsonConvert.DeserializeObject<BookDetail>(httpresponse.Content.ReadAsStringAsync().Result) : null;
                    }

                    if (_book != null)
                    {
                        var _image = readerBaseUrl + "/images/" + _book.Image;
                        var _fullimage = prdDetail.FullImage;

                        // Pulls the href of each anchor in FullImage's HTML. For "<a
                        // href='x.jpg'>", this yields "x.jpg". No match gives null, and more than
                        // one match throws in SingleOrDefault.
                        Regex regex = new Regex(@"<a [^>]*href=(?:'(?<href>.*?)'|""(?<href>.*?)"")", RegexOptions.IgnoreCase);
                        _fullimage = regex.Matches(_fullimage)
                           .OfType<Match>()
                           .Select(m => m.Groups["href"].Value)
                           .SingleOrDefault();

                        // The server image is used only if its name contains a dot. "cover.png"
                        // becomes readerBaseUrl + "/images/cover.png"; otherwise the href is used.
                        var imgpath = _book.Image.Contains(".") ? _image : _fullimage;

                        // The product Name is used because it becomes the book's Title, and Book
                        // looks for the same "Title.zip" name.
                        bool _isDownloaded = DependencyService.Get<ISaveAndLoad>().IsDownloaded(prdDetail.Name + ".zip");

                        Book book = new Book()
                        {
                            Author = prdDetail.Author,
                            BookId = prdDetail.BookId,
                            Image = imgpath,
                            ISBN = prdDetail.ProductId,
                            Title = prdDetail.Name,
                            VendorKey = WebUtility.UrlEncode(_book.VendorKey),
                            BookIsDownloaded = _isDownloaded
                        };
                        bookList.Add(book);
                    }
                }
                return bookList;
            }
            return null;
        }

        /// <summary>
        /// The getter builds a new Command on each read. Offline, it only resets the flags.
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                return new Command(async () =>
                {
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        IsRefreshing = IsBusy = true;
                        var booklist = await GetBookList();

                        // A failed purchase lookup keeps the current list. "Books" is raised by
                        // hand because its setter does not notify.
                        if (booklist != null)
                        {
                            Books = new ObservableCollection<Book>();
                            booklist.ForEach(book => Books.Add(book));
                            OnPropertyChanged("Books");
                        }

                        IsRefreshing = IsBusy = false;
                    }
                    else
                    {
                        // Do Nothing (don't refresh)
                        IsRefreshing = IsBusy = false;
                    }
                });
            }
        }

        public Command LogoutCommand { get; }

        /// <summary>
        /// There is no await inside, so GetBooks runs synchronously on the caller's thread before
        /// the task completes.
        /// </summary>
        public async Task<List<Book>> GetBookList()
        {
            return GetBooks();
        }

        /// <summary>
        /// ReplaceExisting rewrites the whole file, so the saved list always matches the last
        /// successful fetch. Callers cannot await this async void method.
        /// </summary>
        public async void SaveBooksforOfflineReading(List<Book> _booklist)
        {
            OfflineBooks offlineBooks = new OfflineBooks
            {
                Books = _booklist,

            };

            string folderPath = DependencyService.Get<ISaveAndLoad>().GetAppFolderPath();
            IFileSystem fileSystem = FileSystem.Current;
            IFolder rootFolder = fileSystem.GetFolderFromPathAsync(folderPath).Result;
            var folder = await rootFolder.CreateFolderAsync("BookFolder", CreationCollisionOption.OpenIfExists);

            var file = await folder.CreateFileAsync("offlineBooks.txt", CreationCollisionOption.ReplaceExisting);
            string jsonStringdata = JsonConvert.SerializeObject(offlineBooks);
            await PCLStorage.FileExtensions.WriteAllTextAsync(file, jsonStringdata);
        }

        /// <summary>
        /// Logout is delegated to the single App instance.
        /// </summary>
        private async void ExecuteLogoutCommand()
        {
            App.TheOneAndOnlyApp.Logout_Tapped();
        }
    }

    /// <summary>
    /// Pairs an image URL with a file name, the element type of Items.
    /// </summary>
    public class ItemModel
    {
        public string ImageUrl { get; set; }
        public string FileName { get; set; }
    }
}
