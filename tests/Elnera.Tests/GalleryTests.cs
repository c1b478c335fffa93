/*
 * Checks the book gallery through TestDevice: the listed books, the offline list kept between
 * starts, refreshing, downloading, reading a decrypted copy and deleting after five taps. Every
 * test calls TestDevice.New, Start and SignIn in that order, and SignIn hands back the gallery
 * page. The helpers below read the GalleryViewModel bound to that page, so renaming a book object
 * there changes what a later tap finds.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using Elnera.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Elnera.Tests
{
    public class GalleryTests
    {
        static GalleryViewModel Model(Page gallery) => (GalleryViewModel)gallery.BindingContext;

        /// <summary>
        /// Single throws unless exactly one book has the title, so a renamed book must be looked up
        /// by its new title.
        /// </summary>
        static Book Book(Page gallery, string title) => Model(gallery).Books.Single(b => b.Title == title);

        static Book Download(Page gallery, string title)
        {
            TestDevice.TapBook(gallery, title);
            var book = Book(gallery, title);
            // Success and failure both set a status message, so this wait ends either way;
            // IsDownloading must also be false so that the wait does not end mid-download.
            TestDevice.WaitFor(() => book.DownloadStatusMessage != null && !book.IsDownloading);
            return book;
        }

        [Fact]
        public void GalleryListsTheBoughtBooksAndKeepsThemForOfflineUse()
        {
            TestDevice.New();
            Directory.CreateDirectory(TestDevice.BookFolder);
            // A leftover decrypted copy is written before the app starts; the first check after
            // sign-in requires the app to have deleted it.
            File.WriteAllText(Path.Combine(TestDevice.BookFolder, "Old_dec.epub"), "decrypted");
            TestDevice.Start();
            var gallery = TestDevice.SignIn();

            Assert.False(File.Exists(Path.Combine(TestDevice.BookFolder, "Old_dec.epub")));
            Assert.Equal(new[] { "Sea Stories", "Lighthouse" }, Model(gallery).Books.Select(b => b.Title));
            Assert.Equal("https://reader.bookstore.example/images/sea-stories.png", Book(gallery, "Sea Stories").Image);
            Assert.Equal("https://www.bookstore.example/media/lighthouse.jpg", Book(gallery, "Lighthouse").Image);
            Assert.Same(Model(gallery).Books, TestDevice.BookList(gallery).ItemsSource);

            TestDevice.SetOnline(false);
            // The current page is cast to GalleryPage, so an offline restart must open on the
            // gallery without a new sign-in.
            gallery = (GalleryPage)(TestDevice.Start().MainPage as NavigationPage).CurrentPage;
            Assert.Equal(new[] { "Sea Stories", "Lighthouse" }, Model(gallery).Books.Select(b => b.Title));
            Assert.NotNull(TestDevice.WaitForAlert("YOU ARE IN OFFLINE MODE"));

            // With offlineBooks.txt gone, the offline gallery comes up empty, which ties the
            // offline list to that file.
            File.Delete(Path.Combine(TestDevice.BookFolder, "offlineBooks.txt"));
            gallery = (GalleryPage)(TestDevice.Start().MainPage as NavigationPage).CurrentPage;
            Assert.StartsWith("You don't have any downloaded books.", Model(gallery).ErrorMessage);

            // The shop answers an error page for a member with no shop account: the gallery opens empty and
            // keeps what it saved for offline use.
            TestDevice.SetOnline(true);
            TestDevice.Logout();
            gallery = TestDevice.SignIn("fresh@elnera.example", "Fresh+1&2%");
            Assert.StartsWith("You don't have any downloaded books.", Model(gallery).ErrorMessage);
            Assert.False(File.Exists(Path.Combine(TestDevice.BookFolder, "offlineBooks.txt")));
        }

        [Fact]
        public void PullToRefreshShowsTheNewList()
        {
            TestDevice.New();
            TestDevice.Start();
            var gallery = TestDevice.SignIn();
            var list = TestDevice.BookList(gallery);
            var shown = list.ItemsSource;

            list.RefreshCommand.Execute(null);

            TestDevice.WaitFor(() => !Model(gallery).IsRefreshing);
            // NotSame requires the refresh to install a new collection, the next line requires the
            // list view to show it, and a count of 2 shows that no book was added twice.
            Assert.NotSame(shown, Model(gallery).Books);
            Assert.Same(Model(gallery).Books, list.ItemsSource);
            Assert.Equal(2, Model(gallery).Books.Count);
        }

        [Fact]
        public void DownloadBringsTheBookOrSaysWhyNot()
        {
            TestDevice.New();
            TestDevice.Start();
            var gallery = TestDevice.SignIn();

            var book = Download(gallery, "Sea Stories");
            Assert.Equal("Downloaded, Tap again to view the book", book.DownloadStatusMessage);
            Assert.Equal(Color.Green, book.DownloadStatusMessageColor);
            Assert.True(File.Exists(Path.Combine(TestDevice.BookFolder, "Sea Stories.zip")));

            // The server's file route matches Title + ".zip", so after this rename the download
            // gets a 404 and must end as Failed.
            Book(gallery, "Lighthouse").Title = "Missing Book";
            book = Download(gallery, "Missing Book");
            Assert.Equal("Failed", book.DownloadStatusMessage);
            Assert.Equal(Color.Red, book.DownloadStatusMessageColor);

            book.Title = "../Lighthouse";
            TestDevice.TapBook(gallery, "../Lighthouse");
            Assert.NotNull(TestDevice.WaitForAlert("Invalid book details"));

            // Cleared because the next step waits for the same alert text.
            TestDevice.Alerts.Clear();
            book.Title = "Lighthouse";
            book.ISBN = "";
            TestDevice.TapBook(gallery, "Lighthouse");
            Assert.NotNull(TestDevice.WaitForAlert("Invalid book details"));

            TestDevice.SetOnline(false);
            TestDevice.TapBook(gallery, "Lighthouse");
            Assert.NotNull(TestDevice.WaitForAlert("Your device is offline"));
        }

        [Fact]
        public void ReadingDecryptsTheBookIntoTheReaderPage()
        {
            TestDevice.New();
            TestDevice.Start();
            var gallery = TestDevice.SignIn();
            Download(gallery, "Sea Stories");

            TestDevice.TapBook(gallery, "Sea Stories");

            Assert.NotNull(TestDevice.WaitForPage<HybridEpubViewPage>());
            // The decrypted copy is the title with its space turned into an underscore, plus
            // _dec.epub.
            var epub = Path.Combine(TestDevice.BookFolder, "Sea_Stories_dec.epub");
            using (var archive = ZipFile.OpenRead(epub))
            {
                Assert.Equal("application/epub+zip", new StreamReader(archive.GetEntry("mimetype").Open()).ReadToEnd());
            }
            // The reader's functions are defined in the page once it has loaded, not in the one it replaces.
            var inReader = "evaluate in file:///android_asset/epub.js-master/reader/index.html: ";
            // Counting instead of using Contains lets the waits below tell a first evaluation from
            // a second one.
            int Count(string text) => Regex.Matches(TestDevice.Screen.ToString(), Regex.Escape(text)).Count;
            Assert.True(TestDevice.WaitFor(() => Count(inReader + "function invokeCSharpAction(){LoadEpub('" + epub + "')}") == 1));
            Assert.True(TestDevice.WaitFor(() => Count(inReader + "function SetHeight()") == 1));
            var reader = Path.Combine(System.AppContext.BaseDirectory, "Assets", "epub.js-master", "reader");
            foreach (var script in Regex.Matches(File.ReadAllText(Path.Combine(reader, "index.html")), "<script src=\"([^\"]+)\"").Select(m => m.Groups[1].Value))
            {
                Assert.True(File.Exists(Path.Combine(reader, script)), script);
            }
            Assert.True(File.Exists(Path.Combine(reader, "indexfilemissing.html")));

            // Android makes the reader's view anew: the book renamed at the first open is opened again.
            var view = TestDevice.All<Elnera.CustomControls.HybridEpubView>(TestDevice.Shown()).Single();
            // A new renderer of the type registered for the view is made with Forms.Context and
            // given the same view, so the book is loaded a second time.
            var renderer = (IVisualElementRenderer)Activator.CreateInstance(Registrar.Registered.GetHandlerType(view.GetType()), Forms.Context);
            renderer.SetElement(view);
            // The decrypted copy must outlive the first open, and a second LoadEpub call with the
            // same path must follow.
            Assert.True(File.Exists(epub));
            Assert.True(TestDevice.WaitFor(() => Count(inReader + "function invokeCSharpAction(){LoadEpub('" + epub + "')}") == 2));

            // These 64 zero bytes are not the book encrypted with its vendor key, so reopening it
            // must fall back to the missing-file page.
            File.WriteAllBytes(Path.Combine(TestDevice.BookFolder, "Sea Stories.zip"), new byte[64]);
            ((NavigationPage)Application.Current.MainPage).PopAsync().Wait();
            Assert.False(File.Exists(epub));
            TestDevice.TapBook(gallery, "Sea Stories");
            // The lambda gives null until the missing-file page has finished loading; EndsWith on
            // the trimmed screen text then requires that to be the last line.
            Assert.EndsWith("page finished file:///android_asset/epub.js-master/reader/indexfilemissing.html", TestDevice.WaitFor(() => TestDevice.Screen.ToString().Contains("finished file:///android_asset/epub.js-master/reader/indexfilemissing") ? TestDevice.Screen.ToString().TrimEnd() : null));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FiveTapsAskBeforeDeletingTheBook(bool yes)
        {
            TestDevice.New();
            TestDevice.Start();
            var gallery = TestDevice.SignIn();
            Download(gallery, "Sea Stories");
            var file = Path.Combine(TestDevice.BookFolder, "Sea Stories.zip");
            TestDevice.Answer = yes;

            TestDevice.TapBook(gallery, "Sea Stories", 5);

            Assert.NotNull(TestDevice.WaitForAlert("Delete Book"));
            // For a no, the condition already holds while the file exists, so only a yes makes
            // this wait, for the deletion.
            TestDevice.WaitFor(() => File.Exists(file) != yes, 5);
            Assert.Equal(!yes, File.Exists(file));
        }

        [Fact]
        public void ABookCanBeReadAfterAnOfflineSignIn()
        {
            TestDevice.New();
            TestDevice.Start();
            Download(TestDevice.SignIn(), "Sea Stories");
            TestDevice.SetOnline(false);
            TestDevice.Logout();

            var gallery = TestDevice.SignIn();
            TestDevice.TapBook(gallery, "Sea Stories");

            Assert.NotNull(TestDevice.WaitForPage<HybridEpubViewPage>());
        }
    }
}
