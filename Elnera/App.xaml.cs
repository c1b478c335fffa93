/*
 * Picks the first page when the app is constructed, and handles logout. A stored access token and
 * email lead to the gallery page when online. When offline, that path also needs an offline.txt
 * file in BookFolder that holds a user with a non-empty email; every other case opens the sign-in
 * page. Logout clears the stored credentials and the Useremail property, then returns to sign-in.
 * TheOneAndOnlyApp keeps the running instance reachable from elsewhere, and Database hands out one
 * shared ElneraDatabase.
 */
using System;
using System.Threading.Tasks;

using Newtonsoft.Json;
using PCLStorage;

using Xamarin.Forms;
using Elnera.Views;
using Plugin.Connectivity;

namespace Elnera
{
	public partial class App : Application
	{
        public static App TheOneAndOnlyApp;
        UserAuthinticateViewModel uavm;

        public static ElneraDatabase database;

        /// <summary>
        /// Creates the database on the first read while the field is null, then returns that same
        /// instance on later reads.
        /// </summary>
        public static ElneraDatabase Database
        {
            get
            {
                if (database == null)
                {
                    database = new ElneraDatabase();
                }
                return database;
            }
        }

        public App ()
		{
            InitializeComponent();
            TheOneAndOnlyApp = this;
            uavm = new UserAuthinticateViewModel();
            
            var AcccessToken = SharedSettings.GetAccessToken();
            var Email = SharedSettings.GetLastLoggedInUserEmail();
            User offlineUser = new User();


            // A missing token or a missing email goes straight to SignIn; no file is read.
            if (!String.IsNullOrEmpty(AcccessToken))//If their is access token
            {
                if(!String.IsNullOrEmpty(Email)) //if have email
                {
                    // Offline, the cached user file is read instead; each .Result blocks the
                    // constructor until that file step finishes.
                    if (!CrossConnectivity.Current.IsConnected)
                    {
                        string path = DependencyService.Get<ISaveAndLoad>().GetAppFolderPath();
                        //top root folder
                        IFolder rootFolder = FileSystem.Current.GetFolderFromPathAsync(path).Result;

                        // OpenIfExists reuses an existing BookFolder rather than failing when it
                        // is already there.
                        IFolder folder = Task.Run(async () => await rootFolder.CreateFolderAsync("BookFolder", CreationCollisionOption.OpenIfExists)).Result;
                        ExistenceCheckResult existenceCheck = Task.Run(async () => await folder.CheckExistsAsync("offline.txt")).Result;

                        if (existenceCheck == ExistenceCheckResult.FileExists)
                        {
                            var  iFile = Task.Run(async () => await folder.GetFileAsync("offline.txt")).Result;

                            string data = iFile.ReadAllTextAsync().Result;
                            offlineUser = JsonConvert.DeserializeObject<User>(data);
                        }
                        // Results other than FileExists and NotFound leave the freshly constructed
                        // User in place, so the email check below decides.
                        if (existenceCheck == ExistenceCheckResult.NotFound)
                        {
                            offlineUser = null;
                        }


                        // The email is stored in Properties before GalleryPage is built.
                        if (offlineUser != null && !String.IsNullOrEmpty(offlineUser.Email))
                        {
                            Application.Current.Properties["Useremail"] = offlineUser.Email;
                            MainPage = new NavigationPage(new GalleryPage());

                        }
                        else
                        {

                            MainPage = new SignIn();
                        }

                    }
                    else
                    {
                        // Online, the saved email is trusted directly without opening the offline
                        // file.
                        Application.Current.Properties["Useremail"] = Email;
                        MainPage = new NavigationPage(new GalleryPage());
                    }
                }
                else
                {
                    MainPage = new SignIn();
                }
             }
            else
            {
                MainPage = new SignIn();
            }

        }

        public void Logout_Tapped()
        {
            // Clearing the token makes the constructor choose SignIn on the next start.
            SharedSettings.SetAccessToken(String.Empty);
            SharedSettings.SetLastLoggedInUserEmail(String.Empty);
            Application.Current.Properties["Useremail"] = String.Empty; // Destroy Email
           
            MainPage = new SignIn();

        }

        protected override void OnStart ()
		{
            // Handle when your app starts
        }

		protected override void OnSleep ()
		{
            // Handle when your app sleeps
        }

        protected override void OnResume ()
		{
            // Handle when your app resumes
        }
		
	}
}
