/*
 * Registers an Android implementation with the Xamarin.Forms dependency service so shared code can
 * wipe WebView cookies.
 */
using WELRIVIA.DependencyServices;
using Android.Webkit;

[assembly: Xamarin.Forms.Dependency(typeof(WELRIVIA.DependencyServices.ClearCookies))]

namespace WELRIVIA.DependencyServices
{
    public class ClearCookies : IClearCookies
    {
        public void ClearAllCookies()
        {
            // Empties the process-wide WebView cookie store, so any WebView in the app loses them.
            CookieManager.Instance.RemoveAllCookie();
        }
    }
}
