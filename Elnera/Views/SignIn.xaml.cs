/*
 * Sets up a sign-in page bound to a UserAuthinticateViewModel. If an email was saved in the
 * application properties, the constructor signs in automatically: it fetches that user and
 * replaces the app's main page with a navigation page rooted at GalleryPage. ShowExtraButtons
 * repositions the page's layout elements.
 */
using System;
using Xamarin.Forms;
using Elnera.Views;
using Elnera.ViewModels;
using Elnera.Models;
using Plugin.Connectivity;
using Xamarin.Forms.Xaml;

namespace Elnera.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignIn : ContentPage
    {
        // variable to store font size
        readonly int _placeholderFontSize = 18;
        readonly int _titleFontSize = 14;
        readonly int _topMargin = -32;
		/// <summary>
		/// The page's binding context, shared with AutoSignIn so that its IsBusy flag can drive the
		/// UI.
		/// </summary>
		UserAuthinticateViewModel uavm;

        public SignIn()
        {
		    InitializeComponent();
        

            BindingContext = uavm = new UserAuthinticateViewModel();
            

            // A missing key yields an empty string, which skips auto sign-in.
            string userEmail = Application.Current.Properties.ContainsKey("Useremail") ? (string)Application.Current.Properties["Useremail"] : "";
            if (!string.IsNullOrEmpty(userEmail))//Email
            {
                AutoSignIn(userEmail);//Email
            }
        }

        async void AutoSignIn(string email)
        {
            uavm.IsBusy = true;

            // A separate view model instance fetches the user, so the bound uavm only reports the
            // busy state.
            UserAuthinticateViewModel user = new UserAuthinticateViewModel();
            var confirmeduser = await user.GetUserForSocialLogin(email);
            var Books = confirmeduser.Books;
            // Load Gallery Page
            Application.Current.MainPage = new NavigationPage(new GalleryPage());
            uavm.IsBusy = false;
        }

		void ShowExtraButtons(bool visible)
        {
            
            // Each Rectangle is x, y, width and height, read according to the element's
            // AbsoluteLayout flags.
            AbsoluteLayout.SetLayoutBounds(outerAbs, new Rectangle(0.5, 0.5, 0.8, 0.85));
            AbsoluteLayout.SetLayoutBounds(txtPassword, new Rectangle(0.15, 0.4, 1, 50));
            AbsoluteLayout.SetLayoutBounds(msgAbs, new Rectangle(0.5, 0.48, 0.9, 0.45));
            AbsoluteLayout.SetLayoutBounds(logoAbs, new Rectangle(0.5, 0.05, 0.9, 0.25));
        

        }

    }
	
}
