/*
 * Android launcher activity that initializes the popup plugin, Xamarin.Essentials and
 * Xamarin.Forms in that order before handing control to the shared App through LoadApplication.
 */
using Android.App;
using Android.OS;

namespace WELRIVIA.Droid
{
    [Activity(Label = "WELRIVIA", MainLauncher = true)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Rg.Plugins.Popup.Popup.Init(this);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
        }
    }
}
