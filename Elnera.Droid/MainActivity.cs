/*
 * Launcher activity that initializes Xamarin.Forms with itself before loading the shared App, so
 * Forms services exist when App builds its pages.
 */
using Android.App;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace Elnera.Droid
{
    [Activity(Label = "Elnera", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Xamarin.Forms.Forms.Init(this, bundle);
            LoadApplication(new App());
        }
    }
}
