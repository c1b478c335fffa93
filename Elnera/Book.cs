/*
 * Holds one book for data binding and drives its download, open and delete actions. Setters raise
 * property-change events so bound views see the title, cover and download state. The view/download
 * command checks that Title is a single file name, then opens the reader if "Title.zip" is already
 * stored, or else asks the platform ISaveAndLoad service to fetch it from the reader server.
 * DownloadBook first looks up the book's details by ISBN, stores either a base64 text copy or the
 * zip, and appends the download to a JSON history file. The delete command asks for confirmation
 * before removing stored files.
 */
using Elnera.ViewModels;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.Connectivity;
using Elnera.Views;
using Newtonsoft.Json;
using System.Collections.Generic;
using PCLStorage;
using System.Linq;

namespace Elnera
{
    public class Book : BaseViewModel
    {
        private string title = string.Empty;
        /// <summary>
        /// Default cover until Image is set. It reads the static readerBaseUrl, which is already
        /// assigned before any instance field initializer runs.
        /// </summary>
        private string image = readerBaseUrl + "/images/book01.png";

        private GalleryViewModel gvm;
        public Command ViewDownloadCommand { get; }

        /// <summary>
        /// This field is static, so every Book shares one server root, read once from Constants.
        /// </summary>
        public static string readerBaseUrl = Constants.ReaderBaseUrl;

        public string BookId { get; set; }

        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                // Only Title skips the event when the value is unchanged. The other notifying
                // setters below raise it on every assignment.
                if (title != value)
                {
                    title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        public string Author { get; set; }
        public string ISBN { get; set; }
        public string VendorKey { get; set; }

        /// <summary>
        /// This composite key is computed on each read. For example, ISBN "123", Title "Tale" and
        /// VendorKey "k" give "123/Tale#k". No change event is raised for it, because setting Title
        /// announces only "Title".
        /// </summary>
        public string ISBNTitleVendorKey {
            get {
                return ISBN + "/" + Title + "#" + VendorKey;
            }
        }

        public string Image {
            get { return image; }
            set
            {
                image = value;
                OnPropertyChanged("Image");
            }
        }

        private ImageSource bookImageSource;

        public ImageSource BookImageSource
        {
            get { return bookImageSource; }
            set
            {
                bookImageSource = value;
                OnPropertyChanged("BookImageSource");
            }
        }


        /// <summary>
        /// The auto-properties from here to DownloadStatus raise no change event, so a bound view
        /// only sees the value that was present when it bound.
        /// </summary>
        public bool isDownloadButtonShow { get; set; }

        public bool isViewButtonShow { get; set; }

        public int GridRowValue { get; set; }

        public int GridColumnValue { get; set; }

        /// <summary>
        /// This holds the text "true" rather than a bool.
        /// </summary>
        public string IsVisible { get; set; }

        public string DownloadStatus { get; set; }

        bool isdownloading;
        public bool IsDownloading
        {
            get { return isdownloading; }
            set
            {
                isdownloading = value;
                OnPropertyChanged("IsDownloading");
            }
        }

        string downloadingProgress;
        public string DownloadingProgress
        {
            get { return this.downloadingProgress; }
            set
            {
                downloadingProgress = value;
                OnPropertyChanged("DownloadingProgress");
            }
        }

        string downloadStatusMessage;

        public string DownloadStatusMessage
        {
            get { return this.downloadStatusMessage; }
            set
            {
                downloadStatusMessage = value;
                OnPropertyChanged("DownloadStatusMessage");
            }
        }

        Color downloadStatusMessageColor;

        public Color DownloadStatusMessageColor
        {
            get { return this.downloadStatusMessageColor; }
            set
            {
                downloadStatusMessageColor = value;
                OnPropertyChanged("DownloadStatusMessageColor");
            }
        }

        bool isImageDownloading;

        public bool IsImageDownloading
        {
            get { return this.isImageDownloading; }
            set
            {
                isImageDownloading = value;
                OnPropertyChanged("IsImageDownloading");
            }
        }

        bool bookIsDownloaded;

        public bool BookIsDownloaded
        {
            get { return this.bookIsDownloaded; }
            set
            {
                bookIsDownloaded = value;
                OnPropertyChanged("BookIsDownloaded");
                // Setting true also sets the green "Downloaded" message. Setting false leaves the
                // previous message and colour in place.
                if (value == true)
                {
                    this.DownloadStatusMessage = "Downloaded";
                    DownloadStatusMessageColor = Color.Green;
                }
            }
        }

        /// <summary>
        /// Kept out of JSON, so the saved offline book list does not carry the server record.
        /// </summary>
        [JsonIgnore]
        public BookDetail _readerBook;

        /// <summary>
        /// ISBN and Author default to a single space, not empty. As a result, the ISBN check in
        /// ExecuteViewDownloadCommand passes for a Book whose ISBN was never assigned.
        /// </summary>
        public Book()
        {
            this.BookId = "";
            this.Title = "";
            this.ISBN = " ";
            this.Author = " ";
            this.VendorKey = "";
            this.GridRowValue = 0;
            this.IsVisible = "true";
            this.DownloadStatus = string.Empty;

            _readerBook = new BookDetail();

            // The can-execute predicate reads IsDownloading, so the command reports itself
            // unavailable while a download is flagged.
            ViewDownloadCommand = new Command(
              async () => await ExecuteViewDownloadCommand(),
              () => { return !IsDownloading; });

            DeleteCommand = new Command(
              ExecuteDeleteCommand,
              () => { return !IsDeleting; });
        }

        /// <summary>
        /// Accepts only a single path segment, because titles are joined into URLs and storage
        /// names. "My Book" passes. "", ".", "..", "a/b", "a\b" and any name with an invalid
        /// file-name character fail.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name != "." && name != ".."
                && name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) < 0
                && name.IndexOf('/') < 0 && name.IndexOf('\\') < 0;
        }

        async Task ExecuteViewDownloadCommand()
        {
            // The title is validated first, because every later step uses it as a file name.
            if (!IsPlainFileName(Title))
            {
                await Application.Current.MainPage.DisplayAlert("Invalid book details", "please try again later", "Ok");
                return;
            }

            // A stored zip opens straight in the reader, so this works even when the device is
            // offline.
            if ( DependencyService.Get<ISaveAndLoad>().IsDownloaded(Title + ".zip") )
            {
                await Application.Current.MainPage.Navigation.PushAsync(new HybridEpubViewPage(Title, VendorKey));
                return;
            }

            if (CrossConnectivity.Current.IsConnected)
            {
                if (!string.IsNullOrEmpty(ISBN))
                {
                    // The flag is raised before the download starts.
                    IsDownloading = true;
                    await DownloadEpubFile();
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Invalid book details", "please try again later", "Ok");
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("Your device is offline", "please try again later", "Ok");
            }
        }

        async Task DownloadEpubFile()
        {
            try
            {
                // Both the title and the stored-file test are checked again, so a direct call
                // cannot fetch over an existing copy.
                if (IsPlainFileName(Title) && !DependencyService.Get<ISaveAndLoad>().IsDownloaded(Title + ".zip"))
                {
                    // Uri.AbsoluteUri escapes the parts. For example, Title "My Book" is sent as
                    // "My%20Book.zip".
                    var url = new Uri(readerBaseUrl + "/contents/files/PublicLibrary/" + ISBN + "/" + Title + ".zip");
                    DependencyService.Get<ISaveAndLoad>().DownLoadFile(Title + ".zip", url.AbsoluteUri, ISBN);
                }

            }
            catch (Exception ex)
            {
                // Any exception clears the downloading flag and shows a red "Failed" status.
                IsDownloading = false;
                DownloadStatusMessage = "Failed";
                DownloadStatusMessageColor = Color.Red;
            }

        }


        /// <summary>
        /// This runs in four steps: fetch the BookDetail by ISBN, store the file, record the
        /// download in bookhistory.txt, then open or finish. Any exception lands in the catch at
        /// the end, which resets both flags.
        /// </summary>
        async Task DownloadBook(string isbn)
        {
            try
            {
                IsDownloading = true;
                IsDeleting = false;

                //Get Book Detail using the ISBN
                string webServ_String = readerBaseUrl + "/api/Bdetails/GetBookByISBN?_isbn=" + isbn;
                var client = new HttpClient();
                var response1 = await client.GetAsync(webServ_String);

                string fileExt = ".pdf";
                bool _isEpub = false;

                _readerBook = new BookDetail();
                if (response1 != null)
                {
                    //de-serialize the JSON string  
                    _readerBook = JsonConvert.DeserializeObject<BookDetail>(response1.Content.ReadAsStringAsync().Result);
                    // Continues only when the server's title is a plain file name, because that
                    // title names the stored files.
                    if (_readerBook != null && IsPlainFileName(_readerBook.Title))
                    {
                        // A missing FileExt counts as ".pdf". Only an exact ".epub" takes the zip
                        // path, so ".EPUB" is handled like a PDF.
                        fileExt = _readerBook.FileExt ?? ".pdf";
                        _isEpub = _readerBook.FileExt != null && _readerBook.FileExt.Equals(".epub");

                        // The book files go under GetRootPath, while the history file below goes
                        // under GetAppFolderPath.
                        string folderPath = DependencyService.Get<ISaveAndLoad>().GetRootPath();

                        IFileSystem fileSystem = FileSystem.Current;
                        IFolder rootFolder = fileSystem.GetFolderFromPathAsync(folderPath).Result;
                        var folder = await rootFolder.CreateFolderAsync("BookFolder", CreationCollisionOption.OpenIfExists);

                        bool isDownloaded = false;

                        if (!_isEpub)
                        {
                            await rootFolder.CheckExistsAsync("BookFolder");

                            if (folder != null)
                            {
                                var checkexist = await folder.CheckExistsAsync(_readerBook.Title + ".txt");
                                // An existing .txt is reused, and only a missing one is
                                // downloaded.
                                if (checkexist != ExistenceCheckResult.FileExists)
                                {
                                    // The downloaded bytes are base64-encoded and written as text,
                                    // replacing any file that appears in the meantime.
                                    var encrypteddata = Convert.ToBase64String(await DownloadHelper.CreateDownloadTask(readerBaseUrl + "/contents/files/PublicLibrary/" + _readerBook.ISBN + "/" + _readerBook.Title + ".txt"));
                                    await (await folder.CreateFileAsync(_readerBook.Title + ".txt", CreationCollisionOption.ReplaceExisting)).WriteAllTextAsync(encrypteddata);
                                }
                            }
                        }
                        else
                        {
                            //check book already downloanded
                            isDownloaded = DependencyService.Get<ISaveAndLoad>().IsDownloaded(_readerBook.Title + ".zip");
                            if (!isDownloaded)
                            {
                                var url = new Uri(readerBaseUrl + "/contents/files/PublicLibrary/" + _readerBook.ISBN + "/" + _readerBook.Title + ".zip");
                                // isDownloaded takes the service's result, which decides below
                                // whether the reader opens.
                                isDownloaded = DependencyService.Get<ISaveAndLoad>().DownLoadFile(_readerBook.Title + ".zip", url.AbsoluteUri, _readerBook.ISBN);
                            }
                        }

                        // The history entry is keyed by the isbn that was requested, not by the
                        // one the server returned.
                        BookHistory bookhistory = new BookHistory{ ISBN = isbn, FileExt = fileExt };
                        string foldPath = DependencyService.Get<ISaveAndLoad>().GetAppFolderPath();
                        IFileSystem fileSys = FileSystem.Current;
                        IFolder _rootFolder = fileSys.GetFolderFromPathAsync(foldPath).Result;
                        var folder1 = await _rootFolder.CreateFolderAsync("BookFolder", CreationCollisionOption.OpenIfExists);
                        var file = await folder1.CreateFileAsync("bookhistory.txt", CreationCollisionOption.OpenIfExists);
                        // A newly created, empty file deserializes to null, which the else branch
                        // turns into a new list.
                        var offlinebooks = JsonConvert.DeserializeObject<List<BookHistory>>(PCLStorage.FileExtensions.ReadAllTextAsync(file).Result);
                        if (offlinebooks != null)
                        {
                            if (offlinebooks.Contains(bookhistory))
                            {
                                offlinebooks.Remove(bookhistory);
                            }
                        }
                        else
                        {
                            offlinebooks = new List<BookHistory>();
                        }
                        // The local time is stamped after the old entry is dealt with, so the list
                        // is rewritten with the latest time.
                        bookhistory.DownloadDateTime = System.DateTime.Now;
                        offlinebooks.Add(bookhistory);

                        string jsonStringdata = JsonConvert.SerializeObject(offlinebooks);
                        await PCLStorage.FileExtensions.WriteAllTextAsync(file, jsonStringdata);

                        if (!_isEpub)
                        {
                            MainPage mp = (MainPage)App.Current.MainPage;
                            IsDownloading = false;
                            IsDeleting = false;
                        }
                        else
                        {
                            // The reader opens only when the zip is present. Otherwise
                            // DownloadStatus becomes "downloading, Please wait", which also keeps
                            // IsDownloading true at the check below.
                            if (isDownloaded)
                            {
                                var md = (MainPage)Application.Current.MainPage;
                                await md.Detail.Navigation.PushAsync(new HybridEpubViewPage(_readerBook.Title, _readerBook.VendorKey));
                                IsDownloading = false;
                                IsDeleting = false;
                            }
                            else
                            {
                                DownloadStatus = "downloading, Please wait";
                            }
                        }
                    }
                    else
                    {
                        IsDownloading = false;
                        IsDeleting = false;
                    }
                }
                else
                {
                    IsDownloading = false;
                    IsDeleting = false;
                }

                // An empty DownloadStatus means no pending message, so the downloading flag is
                // cleared. Any message left set keeps the flag as it is.
                if (DownloadStatus == string.Empty)
                {
                    IsDownloading = false;
                }
            }
            catch (Exception)
            {
                // This message is shown for any failure in the steps above, not only network
                // errors.
                DownloadStatus = "There was a problem connecting to the server. Please try again.";
                IsDownloading = false;
                IsDeleting = false;
            }

        }

        /// <summary>
        /// Opens the reader for this book's Title and VendorKey, and clears both flags only after
        /// the page push completes.
        /// </summary>
        async void LoadEpub()
        {
            await Application.Current.MainPage.Navigation.PushAsync(new HybridEpubViewPage(Title, VendorKey));
            IsDownloading = false;
            IsDeleting = false;
        }

        public Command DeleteCommand { get; }
        bool isDeleting = false;
        /// <summary>
        /// Answering "NO" changes nothing. On "YES", DeleteAllEpubs runs before the title check, so
        /// it runs even for an invalid title. Only a plain-file-name title also has its encrypted
        /// e-book removed.
        /// </summary>
        async void ExecuteDeleteCommand()
        {
            var mp = App.Current.MainPage;
            bool answer = await mp.DisplayAlert("Delete Book", "Do you want to permanantly Delete this E-Book?", "YES", "NO");
            if (answer == true)
            {
                DependencyService.Get<ISaveAndLoad>().DeleteAllEpubs();
                if (IsPlainFileName(Title))
                {
                    DependencyService.Get<ISaveAndLoad>().DeleteEncryptedEBook(Title);
                }

                IsDownloading = false;
                IsDeleting = false;
            }
        }

        public bool IsDeleting
        {
            get { return this.isDeleting; }
            set
            {
                isDeleting = value;
                OnPropertyChanged("IsDeleting");
            }
        }

    }

    /// <summary>
    /// The server's book record, filled from GetBookByISBN JSON. This file reads Title, ISBN,
    /// FileExt and VendorKey from it.
    /// </summary>
    public class BookDetail
    {
        public int BookId { get; set; }
        public string ISBN { get; set; }
        public string Title { get; set; }
        public string Genre { get; set; }
        public string Author { get; set; }
        public string Vendor { get; set; }
        public string Image { get; set; }

        public string SLTEncryptionKey { get; set; }
        public string VendorKey { get; set; }
        public string FileExt { get; set; }

        public bool IsActiveBook { get; set; }
        public DateTime AddedDate { get; set; }
        public int AddedBy { get; set; }
        public DateTime UpdatedDate { get; set; }
        public int UpdatedBy { get; set; }
    }
}
