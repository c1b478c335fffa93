/*
 * Handles the three sign-in routes on the login screen: username and password, Facebook, and
 * Google. Each route ends by replacing the app's main page with a gallery page. Password login
 * posts form data to a web API and parses the returned user JSON. It saves an offline record to
 * "offline.txt" in a "BookFolder" folder, then asks a device-registration service whether this
 * device may be used. Without a connection, the typed credentials are checked against that saved
 * record instead. The social routes attach a one-shot handler to the plugin's result event and
 * look the account up by email. Each successful route stores the token, login medium and email
 * through SharedSettings and Application.Current.Properties.
 */
using Elnera.Models;
using Elnera.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PCLStorage;
using Plugin.Connectivity;
using Plugin.FacebookClient;
using Plugin.FacebookClient.Abstractions;
using Plugin.GoogleClient;
using Plugin.GoogleClient.Shared;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Elnera.ViewModels;
namespace Elnera
{
    public class UserAuthinticateViewModel : BaseViewModel
    {

        /// <summary>
        /// Facebook plugin singleton. Its IsLoggedIn, Logout, OnUserData event and
        /// RequestUserDataAsync together drive the Facebook route.
        /// </summary>
        public IFacebookClient _facebookService = CrossFacebookClient.Current;
        /// <summary>
        /// Google plugin singleton. ActiveToken, Logout, the OnLogin event and LoginAsync drive the
        /// Google route.
        /// </summary>
        IGoogleClientManager _googleService = CrossGoogleClient.Current;
        /// <summary>
        /// Backing field for IsBusy. Only ExecuteLogin sets the property in this class, so the
        /// social routes never disable the commands.
        /// </summary>
        private bool isBusy;

        /// <summary>
        /// Each failed path overwrites this message. No path in this class clears it on success.
        /// </summary>
        private string errorMessage =string.Empty;
        public string ErrorMessage
        {
            get { return errorMessage; }
            set { errorMessage = value; OnPropertyChanged("ErrorMessage"); }
        }

        /// <summary>
        /// Bound to the username entry. The offline branch calls UserName.Equals, so a null value
        /// throws there, and the catch reports invalid credentials.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Bound to the password entry. It is compared with string.Empty only in the online branch,
        /// and checked for emptiness offline inside VerifyOfflinePassword.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Starts true so the Facebook button is usable before any attempt. Afterwards IsBusy keeps
        /// it as the inverse of the busy flag.
        /// </summary>
        private bool fbButtonIsEnable = true;
        public bool FBButtonIsEnable
        {
            get { return fbButtonIsEnable; }
            set { fbButtonIsEnable = value; OnPropertyChanged("FBButtonIsEnable"); }
        }

        /// <summary>
        /// The setter stores the value, mirrors its inverse into FBButtonIsEnable, and raises the
        /// change notification. It then calls ChangeCanExecute on every command so each !IsBusy
        /// predicate is re-queried. This relies on the constructor having assigned all three
        /// commands.
        /// </summary>
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                FBButtonIsEnable = !isBusy;
                OnPropertyChanged("IsBusy");
                LoginCommand.ChangeCanExecute();
                LoginWithFacebookCommand.ChangeCanExecute();
                LoginWithGoogleCommand.ChangeCanExecute();
            }
        }

        public Command LoginCommand { get; }
        public Command LoginWithFacebookCommand { get; }

        public Command LoginWithGoogleCommand { get; }

        public bool IsDownloading { get; set; }

        /// <summary>
        /// All three commands share the same predicate, so a single IsBusy change enables or
        /// disables them together.
        /// </summary>
        public UserAuthinticateViewModel()
        {
            LoginCommand = new Command(ExecuteLogin, () => { return !IsBusy; });

            LoginWithFacebookCommand = new Command(ExecuteLoginWithFacebookCommand, () => { return !IsBusy; });

            LoginWithGoogleCommand = new Command(ExecuteLoginWithGoogleCommand, () => { return !IsBusy; });
        }

        /// <summary>
        /// Picks one of three branches: offline check against the saved record, rejection of empty
        /// fields, or online verification. A shared final step then navigates when a user with an
        /// email was found. Setting IsBusy first disables the commands for the whole attempt.
        /// </summary>
        private async void ExecuteLogin()
        {
            try
            {
                IsBusy = true;
                
                // Starts as an empty User rather than null. The final step therefore tests both
                // the object and its Email before navigating.
                User _user = new User();

                if (CrossConnectivity.Current.IsConnected == false)
                {
                    // The platform service supplies the app folder. This is the same location
                    // SaveCredentialsforOfflineReading writes to, so the offline check reads the
                    // last saved login.
                    string savePath = DependencyService.Get<ISaveAndLoad>().GetAppFolderPath();
                    IFolder folder;
                    var bookExist = await FileSystem.Current.GetFolderFromPathAsync(savePath);
                    // OpenIfExists reuses the folder when it exists and creates it otherwise.
                    folder = await bookExist.CreateFolderAsync("BookFolder", CreationCollisionOption.OpenIfExists);
                    var existenceCheck = await folder.CheckExistsAsync("offline.txt");
                    if (existenceCheck == ExistenceCheckResult.FileExists)
                    {
                        var file = await folder.GetFileAsync("offline.txt");
                        string readValues = file.ReadAllTextAsync().Result;
                        // The file holds a serialized OfflineReading but is read back as a User.
                        // Only properties whose JSON names match are filled.
                        _user = JsonConvert.DeserializeObject<User>(readValues);

                        string emailaddress = _user.Email;
                        string password = _user.Password;

                        // The email comparison is an exact, case-sensitive match. The password is
                        // verified against the stored hash. On a match _user keeps the saved
                        // record, so the final step can navigate without the network.
                        if ((UserName.Equals(emailaddress))&&(VerifyOfflinePassword(Password, password)))
                        {
                            
                        }
                        else
                        {
                            _user = null;
                            ErrorMessage = "Invalid username or password";
                        }
                    }
                    else if (existenceCheck == ExistenceCheckResult.NotFound)
                    {
                        // No saved record means offline login is impossible, so the message points
                        // to the missing connection.
                        _user = null;
                        ErrorMessage = "Internet connection not available...";
                    }

                }
                else if(UserName == string.Empty || Password == string.Empty)
                {
                    // Online attempt with an empty field: _user stays the empty User, and the
                    // final step decides the outcome.
                    ErrorMessage = "Invalid username or password";
                }
                else
                {
                    // GetUser returns null when the server rejects the credentials. On success it
                    // has already rewritten the offline record.
                    _user = await GetUser(UserName, Password);
                    if (_user != null)
                    {
                        // The numeric user id is stored as the access token. "UserLogin" marks
                        // this medium, apart from "FBLogin" and "GLogin" used by the social
                        // routes.
                        SharedSettings.SetAccessToken(_user.UserId.ToString());
                        SharedSettings.SetLastLoggedInMedia("UserLogin");
                        SharedSettings.SetLastLoggedInUserEmail(_user.Email);
                    }
                    else
                    {
                        ErrorMessage = "Invalid username or password";
                    }
                }

                // Shared by the offline and online branches. Offline success also passes this
                // test, because the saved record carries the email.
                if (_user != null && _user.Email != null)
                {
                    Application.Current.Properties["UserName"] = _user.FirstName + " " + _user.LastName;
                    Application.Current.Properties["Useremail"] = _user.Email;

                   // The device limit is checked only with a connection. An offline login goes
                   // straight to the gallery.
                   if(CrossConnectivity.Current.IsConnected == true)
                    {
                        bool isAllowToUseDevice = await IsAllowToUseDevice(_user.Email);
                        if (isAllowToUseDevice == true)
                        {
                            Application.Current.MainPage = new NavigationPage(new GalleryPage());
                        }
                        else
                        {
                            // IsAllowToUseDevice also returns false on any exception, so a failed
                            // request shows this same alert.
                            await Application.Current.MainPage.DisplayAlert("Devices", "Maximum device count exceeded.", "OK");
                        }
                    }
                    else
                    {
                        Application.Current.MainPage = new NavigationPage(new GalleryPage());
                    }
                }
                else if (CrossConnectivity.Current.IsConnected == false)
                {
                }
                else
                {
                    // Reached online when no user or no email was obtained. An offline failure
                    // already set its message, so that branch above stays empty.
                    ErrorMessage = "Invalid username or password";
                }

                // Reset on normal completion. The catch resets it too, so the commands are
                // re-enabled on both paths.
                IsBusy = false;
            }
            catch (Exception)
            {
                IsBusy = false;
                // Any exception in the flow ends here with the generic credentials message. That
                // includes a null UserName offline, a malformed saved file, or an unexpected
                // server JSON shape.
                ErrorMessage = "Invalid username or password";
            }
            
        }


        /// <summary>
        /// Starts a Facebook data request and handles its outcome in an event handler, not after
        /// the await. Navigation happens inside that handler.
        /// </summary>
        private async void ExecuteLoginWithFacebookCommand()
        {
            try
            {
                var auth = new AuthNetwork
                {
                    Name = "Facebook",
                    Icon = "ic_fb",
                    Foreground = "#FFFFFF",
                    Background = "#4768AD"
                };

                if (_facebookService.IsLoggedIn)
                {
                    // Logging out first makes every tap start a new Facebook authorization instead
                    // of reusing a session.
                    _facebookService.Logout();
                }

                // Declared before it is assigned so the lambda can refer to itself when it
                // unsubscribes at the end.
                EventHandler<FBEventArgs<string>> userDataDelegate = null;

                userDataDelegate = async (object sender, FBEventArgs<string> e) =>
                {
                    // A null argument returns before the unsubscribe line, so the handler stays
                    // attached in that case.
                    if (e == null) return;

                    switch (e.Status)
                    {

                        case FacebookActionStatus.Completed:
                            // The profile JSON is deserialized on a thread-pool thread.
                            var facebookProfile = await Task.Run(() => JsonConvert.DeserializeObject<FacebookProfile>(e.Data));
                            var data = new NetworkAuthData
                            {
                                Id = facebookProfile.Id,
                                Logo = auth.Icon,
                                Foreground = auth.Foreground,
                                Background = auth.Background
                            };

                            data.Picture = facebookProfile.Picture?.Data.Url;
                            data.Name = facebookProfile.FirstName + " " + facebookProfile.LastName;

                            // The Facebook email must match an account on the member service. This
                            // lookup also overwrites the offline record, with an empty password.
                            User _user = await GetUserForSocialLogin(facebookProfile.Email);

                            if (_user != null)
                            {
                                SharedSettings.SetAccessToken(_user.UserId.ToString());
                                SharedSettings.SetLastLoggedInMedia("FBLogin");
                                SharedSettings.SetLastLoggedInUserEmail(_user.Email);
                                Application.Current.Properties["UserName"] = _user.FirstName + " " + _user.LastName;
                                // Stores the email from the Facebook profile, not the one returned
                                // by the member service.
                                Application.Current.Properties["Useremail"] = facebookProfile.Email;
                                Application.Current.MainPage = new NavigationPage(new GalleryPage());
                            }
                            else
                            {
                                await Application.Current.MainPage.DisplayAlert("Facebook Auth Is Success", "You haven't active profile at elnera.example using FB account", "Ok");
                            }
                                
                            break;

                        case FacebookActionStatus.Canceled:
                            await Application.Current.MainPage.DisplayAlert("Facebook Auth", "Canceled", "Ok");
                            break;

                        case FacebookActionStatus.Error:
                            await Application.Current.MainPage.DisplayAlert("Facebook Auth", "Error", "Ok");
                            break;

                        case FacebookActionStatus.Unauthorized:
                            await Application.Current.MainPage.DisplayAlert("Facebook Auth", "Unauthorized", "Ok");
                            break;

                    }

                    // Runs for every handled status, so the next tap's handler is the only one
                    // attached.
                    _facebookService.OnUserData -= userDataDelegate;
                };

                _facebookService.OnUserData += userDataDelegate;

                // Requests the profile fields parsed above. Only the email read permission is
                // asked for.
                string[] fbRequestFields = { "email", "first_name", "gender", "last_name" };
                string[] fbPermisions = { "email" };
                await _facebookService.RequestUserDataAsync(fbRequestFields, fbPermisions, FacebookPermissionType.Read);

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Mirrors the Facebook route using the Google plugin. The OnLogin event delivers the
        /// outcome, and LoginAsync starts the sign-in.
        /// </summary>
        private async void ExecuteLoginWithGoogleCommand()
        {
            try
            {
                var auth = new AuthNetwork
                {
                    Name = "Google",
                    Icon = "ic_google",
                    Foreground = "#000000",
                    Background = "#F8F8F8"
                };

                // A non-empty ActiveToken means a session exists. Logging out forces a fresh
                // account choice.
                if (!string.IsNullOrEmpty(_googleService.ActiveToken))
                {
                    _googleService.Logout();
                }

                EventHandler<GoogleClientResultEventArgs<GoogleUser>> userLoginDelegate = null;

                userLoginDelegate = async (object sender, GoogleClientResultEventArgs<GoogleUser> e) =>

                {
                    switch (e.Status)
                    {
                        case GoogleActionStatus.Completed:
                            var data = new NetworkAuthData();
                            data.Id = e.Data.Id;
                            data.Logo = auth.Icon;
                            data.Foreground = auth.Foreground;
                            data.Background = auth.Background;
                            // Reads Picture.AbsoluteUri with no null check. If it throws inside
                            // the async handler, the surrounding try does not cover it.
                            data.Picture = e.Data.Picture.AbsoluteUri;
                            data.Name = e.Data.Name;
                            string loggedinUserEmail = e.Data.Email;

                            // Same lookup as the Facebook route, keyed on the Google account
                            // email.
                            User _user = await GetUserForSocialLogin(loggedinUserEmail);

                            if (_user != null)
                            {
                                SharedSettings.SetAccessToken(_user.UserId.ToString());
                                SharedSettings.SetLastLoggedInMedia("GLogin");
                                SharedSettings.SetLastLoggedInUserEmail(_user.Email);
                                Application.Current.Properties["UserName"] = _user.FirstName + " " + _user.LastName;
                                Application.Current.Properties["Useremail"] = loggedinUserEmail;
                                Application.Current.MainPage = new NavigationPage(new GalleryPage());
                            }
                            else
                            {
                                await Application.Current.MainPage.DisplayAlert("Google Auth Is Success", "You haven't active profile at elnera.example using Google account", "Ok");
                            }

                            break;

                        case GoogleActionStatus.Canceled:
                            await Application.Current.MainPage.DisplayAlert("Google Auth", "Canceled", "Ok");
                            break;

                        case GoogleActionStatus.Error:
                            await Application.Current.MainPage.DisplayAlert("Google Auth", "Error", "Ok");
                            break;

                        case GoogleActionStatus.Unauthorized:
                            await Application.Current.MainPage.DisplayAlert("Google Auth", "Unauthorized", "Ok");
                            break;
                    }

                    // Detaching after each handled status keeps repeated taps from stacking
                    // handlers.
                    _googleService.OnLogin -= userLoginDelegate;
                };

                _googleService.OnLogin += userLoginDelegate;

                await _googleService.LoginAsync();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns a populated User when the server accepts the credentials, otherwise null. On
        /// success it rewrites the offline record before returning. Null arguments return null
        /// without any request.
        /// </summary>
        public async Task<User> GetUser(string userName, string password)
        {
            User _user = new User();
            if (userName != null && password != null)
            {
                if (UserName != string.Empty && password != string.Empty)
                {
                    // Both values are trimmed and URL-encoded before being sent as a form body. A
                    // password with leading or trailing spaces is therefore sent without them.
                    string userNameEncode = WebUtility.UrlEncode(userName.Trim());
                    string passwordEncode = WebUtility.UrlEncode(password.Trim());

                    string baseUrl = "https://www.elnera.example";
                    string url = baseUrl + "/api/v2/user/login";

                    HttpClient client = new HttpClient();
                    var contentType = "application/x-www-form-urlencoded";
                    var content = new StringContent("username=" + userNameEncode + "&password=" + passwordEncode, Encoding.UTF8, contentType);

                    HttpResponseMessage response = await client.PostAsync(url, content);

                    
                    if (response != null)
                    {
                        // The body is read synchronously with .Result inside this async method.
                        string responseFromServer = response.Content.ReadAsStringAsync().Result;

                        // The server reports bad credentials with this text in the body. Any other
                        // body is parsed as JSON, and a parse failure propagates to the caller's
                        // catch.
                        if ((responseFromServer.Contains("Wrong username or password.")))
                        {
                            _user = null;
                        }
                        else
                        {
                            var userObj = JObject.Parse(responseFromServer);

                            JToken userInfo = userObj["user"];

                            _user.Email = Convert.ToString(userInfo["mail"]);
                            // Names sit three levels deep: field_first_name, then "und", then the
                            // first element's "safe_value". A missing level throws.
                            _user.FirstName = Convert.ToString(userInfo["field_first_name"]["und"][0]["safe_value"]);
                            _user.LastName = Convert.ToString(userInfo["field_last_name"]["und"][0]["safe_value"]);
                            // uid arrives as a JSON value, is converted to a string, then to an
                            // int. For example, "42" becomes 42.
                            _user.UserId = Convert.ToInt32(Convert.ToString((userInfo["uid"])));
                            // status is read as a string and then a 16-bit number. For example,
                            // "1" becomes 1 and then true, and "0" becomes false.
                            _user.IsActive = Convert.ToBoolean(Convert.ToInt16(Convert.ToString((userInfo["status"]))));
                            
                        }
                    }
                    if (_user != null)
                    {
                        // The raw password is passed here and hashed inside. Offline verification
                        // can then use the same typed value later.
                        await SaveCredentialsforOfflineReading(_user, password);
                        return _user;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Builds an OfflineReading from the user and writes it as JSON. ReplaceExisting keeps just
        /// one record, from the most recent online login.
        /// </summary>
        public async Task SaveCredentialsforOfflineReading(User _user, string usePassword)
        {
            OfflineReading offlinereading = new OfflineReading();
            // Local time of this save.
            offlinereading.SignInTime = DateTime.Now;

            offlinereading.UserId = _user.UserId;
            offlinereading.FirstName = _user.FirstName;
            offlinereading.MiddleInitial = _user.MiddleInitial;
            offlinereading.LastName = _user.LastName;
            offlinereading.UserName = _user.UserName;
            // Null or empty passwords are stored as they are. Social logins pass String.Empty, and
            // VerifyOfflinePassword returns false for an empty stored value, so offline login then
            // fails.
            offlinereading.Password = string.IsNullOrEmpty(usePassword) ? usePassword : HashOfflinePassword(usePassword);
            offlinereading.Salt = _user.Salt;
            offlinereading.Email = _user.Email;
            offlinereading.Mobile = _user.Mobile;
            offlinereading.Image = _user.Image;
            offlinereading.IsActive = _user.IsActive;

            string savePath = DependencyService.Get<ISaveAndLoad>().GetAppFolderPath();
            IFolder folder;
            IFile myFile;

            var bookExist = await FileSystem.Current.GetFolderFromPathAsync(savePath);
            folder = await bookExist.CreateFolderAsync("BookFolder", CreationCollisionOption.OpenIfExists);


            myFile = await folder.CreateFileAsync("offline.txt", CreationCollisionOption.ReplaceExisting);
            var serializedBook = JsonConvert.SerializeObject(offlinereading);
            await myFile.WriteAllTextAsync(serializedBook);
        }

        /// <summary>
        /// Produces "pbkdf2$salt$key" with a fresh random 16-byte salt and a 32-byte PBKDF2 key
        /// over 10000 iterations. Base64 makes the salt 24 characters and the key 44. Because the
        /// salt differs on every call, hashing the same password twice gives different strings.
        /// Verification must therefore re-derive with the stored salt.
        /// </summary>
        private static string HashOfflinePassword(string password)
        {
            byte[] salt = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }
            using (var kdf = new Rfc2898DeriveBytes(password, salt, 10000))
            {
                return "pbkdf2$" + Convert.ToBase64String(salt) + "$" + Convert.ToBase64String(kdf.GetBytes(32));
            }
        }

        /// <summary>
        /// Returns true only when the typed password matches the stored value. Empty input on
        /// either side returns false.
        /// </summary>
        private static bool VerifyOfflinePassword(string password, string stored)
        {
            if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(stored))
            {
                return false;
            }
            string[] parts = stored.Split('$');
            // A value not in the three-part "pbkdf2" form is compared directly with the typed
            // password as plain text.
            if (parts.Length != 3 || parts[0] != "pbkdf2")
            {
                return password.Equals(stored);
            }
            byte[] salt = Convert.FromBase64String(parts[1]);
            byte[] expected = Convert.FromBase64String(parts[2]);
            byte[] actual;
            using (var kdf = new Rfc2898DeriveBytes(password, salt, 10000))
            {
                // Derives exactly as many bytes as were stored, so both arrays have the same
                // length for the loop.
                actual = kdf.GetBytes(expected.Length);
            }
            // ORs the XOR of each byte pair into diff and has no early exit, so every byte is
            // compared. For example, 0x5A against 0x5A adds 0, while 0x5A against 0x5B sets bit 1,
            // and diff stays non-zero.
            int diff = 0;
            for (int i = 0; i < expected.Length; i++)
            {
                diff |= expected[i] ^ actual[i];
            }
            return diff == 0;
        }
     

        /// <summary>
        /// Decides whether this device may be used with the account. A null or empty device list
        /// registers this device. A list of 1 to 10 approves it when its ID is present. Otherwise
        /// it is registered only if at most 2 devices exist. More than 10 returns false.
        /// </summary>
        public async Task<bool> IsAllowToUseDevice(string userEmail)
        {
            try
            {
                HttpClient client = new HttpClient();

                bool thisDeviceApprove = false;

                string baseUrl = "https://reader.elnera.example";
                var url = baseUrl + "/api/Bdetails/GetUserDevices?_useremail=" + WebUtility.UrlEncode(userEmail);

                HttpResponseMessage response = await client.GetAsync(url);

                if (response != null)
                {
                    var userDevices = JsonConvert.DeserializeObject<List<UserDevices>>(response.Content.ReadAsStringAsync().Result);
                    if (userDevices != null && userDevices.Count > 0)
                    {
                        string masterDeviceID = DependencyService.Get<ISaveAndLoad>().GetDeviceID();

                        // Worked cases: two listed devices without this ID trigger AddNewDevice,
                        // three return false, and eleven return false even if this ID is listed.
                        if (userDevices.Count <= 10)
                        {
                            foreach (var device in userDevices)
                            {
                                // The loop continues after a match. The result is the same, since
                                // the flag only ever turns true.
                                if (device.DeviceId == masterDeviceID)
                                {
                                    thisDeviceApprove = true;
                                }
                            }

                            if (thisDeviceApprove == false && userDevices.Count <= 2)
                            {
                                var addToUserDevice = await AddNewDevice(userEmail);
                                if (addToUserDevice)
                                {
                                    thisDeviceApprove = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        var addToUserDevice = await AddNewDevice(userEmail);
                        if (addToUserDevice)
                        {
                            thisDeviceApprove = true;
                        }
                    }
                }
                else
                {
                    var addDevice = await AddNewDevice(userEmail);
                    if (addDevice)
                    {
                        thisDeviceApprove = true;
                    }
                }
                return thisDeviceApprove;
            }
            catch(Exception)
            {
                // Any failure, including bad JSON or a network error, denies the device.
                return false;
            }
        }

        /// <summary>
        /// Registers this device for the email as a one-element JSON list. The list is
        /// base64-encoded into the "stream" query parameter of a GET request. Returns true only for
        /// a success status code.
        /// </summary>
        public async Task<bool> AddNewDevice(string userEmail)
        {
            try
            {
                bool status = false;

                HttpClient client = new HttpClient();

                string masterDeviceID = DependencyService.Get<ISaveAndLoad>().GetDeviceID();

                string jsonData;

                List<UserDevices> usrdevices = new List<UserDevices>();
                UserDevices device = new UserDevices();

                // Both timestamps take local time when the request is built.
                device.AddedDate = DateTime.Now;
                device.DeviceId = masterDeviceID;
                device.IsActiveDevice = true;
                device.EMail = userEmail;
                device.UpdatedDate = DateTime.Now;
                usrdevices.Add(device);

                jsonData = JsonConvert.SerializeObject(usrdevices);
                var base64text = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(jsonData));

                string baseUrl = "https://reader.elnera.example";
                string url = baseUrl + "/api/Bdetails/SaveDeviceDetails?stream=" + base64text;
                
                HttpResponseMessage response = await client.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    status = true;
                }

                return status;
            }
            catch(Exception)
            {
                return false;
            }
        }

        private async void ExecuteLoginFBSignIn()
        {

        }
        
        /// <summary>
        /// Fetches the member record for an email and returns it, or null on any exception. It also
        /// rewrites the offline record with an empty password.
        /// </summary>
        public async Task<User> GetUserForSocialLogin(string email)
        {
            try
            {
                User _user = null;
                string useremail = WebUtility.UrlEncode(email);

                string baseUrl = "https://reader.elnera.example";
                string url = baseUrl + "/api/Bdetails/GetMemberDetailsForSocialLogin?_uname=" + useremail;

                HttpClient client = new HttpClient();

                HttpResponseMessage response = await client.GetAsync(url);

                if (response != null)
                {
                    string responseFromServer = response.Content.ReadAsStringAsync().Result;

                    // A body that deserializes to null leaves _user null. The save below then
                    // throws on _user.UserId, and the catch returns null.
                    _user = JsonConvert.DeserializeObject<User>(responseFromServer,
                    new JsonSerializerSettings() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
                }

                await SaveCredentialsforOfflineReading(_user, String.Empty);

                return _user;
            }
            catch(Exception)
            {
                return null;
            }
        }
    }
}
