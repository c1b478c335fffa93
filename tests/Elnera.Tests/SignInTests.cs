using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Elnera.Views;
using Xamarin.Forms;
using Xunit;

namespace Elnera.Tests
{
    public class SignInTests
    {
        /// <summary>
        /// Null means keep waiting: while the view model is busy or its message is still empty, so
        /// an attempt is read only once it has finished with an error.
        /// </summary>
        static string Error(Page page) => TestDevice.WaitFor(() =>
        {
            var message = ((UserAuthinticateViewModel)page.BindingContext).ErrorMessage;
            return ((UserAuthinticateViewModel)page.BindingContext).IsBusy || message == "" ? null : message;
        });

        static string TrySignIn(string userName, string password)
        {
            var page = TestDevice.TypeSignIn(userName, password);
            TestDevice.Tap(page, "Login");
            return Error(page);
        }

        [Fact]
        public void SignInKeepsTheUserAndRegistersTheDeviceThenLogoutForgetsIt()
        {
            TestDevice.New();
            TestDevice.Start();
            Assert.NotNull(TestDevice.SignIn());

            Assert.Equal("UserLogin", SharedSettings.GetLastLoggedInMedia());
            var offline = File.ReadAllText(Path.Combine(TestDevice.BookFolder, "offline.txt"));
            // The saved offline record must hold a pbkdf2$ hash and not the typed password
            // Secret123.
            Assert.Contains("\"Password\":\"pbkdf2$", offline);
            Assert.DoesNotContain("Secret123", offline);
            var deviceId = DependencyService.Get<ISaveAndLoad>().GetDeviceID();
            var devices = new HttpClient().GetStringAsync("https://reader.elnera.example/api/Bdetails/GetUserDevices?_useremail=reader@elnera.example").Result;
            Assert.Contains(deviceId, devices);

            TestDevice.Start();
            Assert.IsType<GalleryPage>(TestDevice.Shown());
            TestDevice.Logout();
            Assert.IsType<SignIn>(TestDevice.Shown());
            // After a logout the token is the empty string, whereas the failed attempts of the
            // next test leave it null.
            Assert.Equal("", SharedSettings.GetAccessToken());

            TestDevice.Leave();
            TestDevice.Start();
            Assert.IsType<SignIn>(TestDevice.Shown());
            // A password with characters that a form escapes.
            Assert.NotNull(TestDevice.SignIn("fresh@elnera.example", "Fresh+1&2%"));
        }

        [Fact]
        public void OnlineSignInRefusesEmptyFieldsWrongPasswordsAndTooManyDevices()
        {
            TestDevice.New();
            TestDevice.Start();
            Assert.Equal("Invalid username or password", TrySignIn("reader@elnera.example", ""));
            Assert.Equal("Invalid username or password", TrySignIn("reader@elnera.example", "Wrong1"));
            Assert.Null(SharedSettings.GetAccessToken());

            // The device limit shows up as an alert, and the app must stay on the sign-in page.
            TestDevice.Tap(TestDevice.TypeSignIn("busy@elnera.example", "Secret456"), "Login");
            Assert.NotNull(TestDevice.WaitForAlert("Maximum device count exceeded."));
            Assert.IsType<SignIn>(TestDevice.Shown());
        }

        [Fact]
        public void OfflineSignInChecksTheSavedCredentials()
        {
            TestDevice.New();
            TestDevice.Start();
            TestDevice.SetOnline(false);
            // With no earlier online sign-in on this device, there are no saved credentials, and
            // the attempt is refused for lack of a connection.
            Assert.Equal("Internet connection not available...", TrySignIn("reader@elnera.example", "Secret123"));

            TestDevice.SetOnline(true);
            TestDevice.SignIn();
            TestDevice.SetOnline(false);
            TestDevice.Logout();
            Assert.Equal("Invalid username or password", TrySignIn("reader@elnera.example", "Wrong1"));
            Assert.NotNull(TestDevice.SignIn());
        }

        [Theory]
        [InlineData("Facebook")]
        [InlineData("Google")]
        public void SocialSignInOpensTheGalleryForAKnownMemberOnly(string network)
        {
            TestDevice.New();
            TestDevice.Start();
            TestDevice.Tap(TestDevice.Shown(), network);
            Assert.NotNull(TestDevice.WaitForAlert("Canceled"));

            Environment.SetEnvironmentVariable("ELNERA_DEVICE_ACCOUNT", "stranger@elnera.example");
            TestDevice.Tap(TestDevice.Shown(), network);
            Assert.NotNull(TestDevice.WaitFor(() => TestDevice.Alerts.FirstOrDefault(a => a.Message.StartsWith("You haven't active profile"))));

            Environment.SetEnvironmentVariable("ELNERA_DEVICE_ACCOUNT", "social@elnera.example");
            TestDevice.Tap(TestDevice.Shown(), network);
            Assert.NotNull(TestDevice.WaitForPage<GalleryPage>());
            Assert.Equal("social@elnera.example", SharedSettings.GetLastLoggedInUserEmail());
        }

        [Fact]
        public void AnOfflineSignInIsSignedInAgainWhenTheAppStartsOnline()
        {
            TestDevice.New();
            TestDevice.Start();
            // The online sign-in first saves the credentials that the offline sign-in below
            // checks.
            TestDevice.SignIn("fresh@elnera.example", "Fresh+1&2%");
            TestDevice.Logout();
            TestDevice.SetOnline(false);
            TestDevice.Start();
            TestDevice.SignIn("fresh@elnera.example", "Fresh+1&2%");
            // Leave keeps the offline session, so the online Start below must reach the gallery
            // without typing credentials.
            TestDevice.Leave();

            TestDevice.SetOnline(true);
            TestDevice.Start();

            Assert.NotNull(TestDevice.WaitForPage<GalleryPage>());
        }
    }
}
