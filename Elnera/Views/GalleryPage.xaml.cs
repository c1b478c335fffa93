/*
 * Shows a gallery of books bound to a GalleryViewModel and keeps each book's download state in
 * step with messages from MessagingCenter. The constructor builds the view model, then subscribes
 * to status and progress messages. Each handler finds its book by matching the ISBN against
 * galleryViewModel.Books and sets that book's download properties. Each time the page appears, it
 * calls DeleteAllEpubs on the platform ISaveAndLoad service and warns when there is no network
 * connection.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Plugin.Connectivity;

namespace Elnera.Views
{
    public partial class GalleryPage : ContentPage
    {
        /// <summary>
        /// Kept as well as BindingContext so the message handlers can reach Books without casting.
        /// </summary>
        GalleryViewModel galleryViewModel;

        public GalleryPage()
        {
            try
            {
                InitializeComponent();

                // The view model must exist before the subscriptions below, because both handlers
                // read its Books list.
                BindingContext = galleryViewModel = new GalleryViewModel();

                MessagingCenter.Subscribe<DownloadStatusMessage>(this, "DownloadStatusMessage", (sender) =>
                {
                    try
                    {
                        string currentBookIsbn = sender.ISBN;

                        // FirstOrDefault yields null when no book has this ISBN, and each case
                        // below then changes nothing.
                        var currentBook = galleryViewModel.Books
                           .FirstOrDefault(f => f.ISBN == currentBookIsbn);

                        // Statuses other than these three strings leave the book untouched. Each
                        // listed status clears IsDownloading and sets a message text and colour.
                        switch (sender.status)
                        {
                            case "COMPLETED":

                                {
                                    if (currentBook != null)
                                    {
                                        currentBook.IsDownloading = false;
                                        currentBook.DownloadStatusMessage = "Downloaded, Tap again to view the book";
                                        currentBook.DownloadStatusMessageColor = Color.Green;
                                    }
                                }

                                break;

                            case "FAILED":

                                {
                                    if (currentBook != null)
                                    {
                                        currentBook.IsDownloading = false;
                                        currentBook.DownloadStatusMessage = "Failed";
                                        currentBook.DownloadStatusMessageColor = Color.Red;
                                    }
                                }

                                break;

                            case "CANCELED":

                                {
                                    if (currentBook != null)
                                    {
                                        currentBook.IsDownloading = false;
                                        currentBook.DownloadStatusMessage = "Canceled";
                                        currentBook.DownloadStatusMessageColor = Color.Red;
                                    }
                                }

                                break;
                        }
                    }

                    catch (Exception)
                    {
                        return;
                    }
                });

                MessagingCenter.Subscribe<DownloadProgressMessage>(this, "DownloadProgressMessage", (sender) =>
                {
                    try
                    {
                        string currentBookIsbn = sender.ISBN;

                        var currentBook = galleryViewModel.Books
                           .FirstOrDefault(f => f.ISBN == currentBookIsbn);

                        // With no matching book, currentBook is null, so this line throws and the
                        // catch returns without any change.
                        currentBook.DownloadingProgress = sender.Progress;
                    }

                    catch (Exception)
                    {
                        return;
                    }
                });
            }

            catch (Exception)
            {
                // Any exception from component setup or from subscribing ends here as one generic
                // alert.
                DisplayAlert("ERROR !", "Please try again later", "OK");
            }
        }

        protected override void OnAppearing()
        {
            // Runs on every appearance, not only the first, so the delete repeats each time the
            // user returns to the page.
            DependencyService.Get<ISaveAndLoad>().DeleteAllEpubs();

            // This is only a warning: the page stays open and usable offline.
            if (!CrossConnectivity.Current.IsConnected)
            {
                DisplayAlert("YOU ARE IN OFFLINE MODE", "Already downloded books can be read", "OK");
            }
        }
    }
}
