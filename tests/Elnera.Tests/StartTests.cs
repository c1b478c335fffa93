/*
 * Checks which page the app shows at launch: the sign-in page with its view model on a new device,
 * and the gallery after a sign-in, both online and offline, as long as the saved offline user file
 * stays in the book folder.
 */
using System.IO;
using Elnera.Views;
using Xunit;

namespace Elnera.Tests
{
    public class StartTests
    {
        [Fact]
        public void FreshDeviceShowsSignInWithItsViewModel()
        {
            TestDevice.New();
            TestDevice.Start();

            var page = Assert.IsType<SignIn>(TestDevice.Shown());
            Assert.IsType<UserAuthinticateViewModel>(page.BindingContext);
        }

        [Fact]
        public void SignedInStartOpensTheGalleryOnlineOrOfflineWithASavedOfflineUser()
        {
            TestDevice.New();
            TestDevice.Start();
            TestDevice.SignIn();

            TestDevice.Start();
            Assert.IsType<GalleryPage>(TestDevice.Shown());

            TestDevice.SetOnline(false);
            TestDevice.Start();
            Assert.IsType<GalleryPage>(TestDevice.Shown());

            // Deleting the saved offline user while the device is still offline sends the next
            // start back to sign-in.
            File.Delete(Path.Combine(TestDevice.BookFolder, "offline.txt"));
            TestDevice.Start();
            Assert.IsType<SignIn>(TestDevice.Shown());
        }
    }
}
