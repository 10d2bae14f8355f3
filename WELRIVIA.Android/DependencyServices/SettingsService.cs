using Android.Content;
using Android.Provider;

[assembly: Xamarin.Forms.Dependency(typeof(WELRIVIA.DependencyServices.SettingsService))]
namespace WELRIVIA.DependencyServices
{
    public class SettingsService : ISettingsService
    {
        /// <summary>
        /// Opens the Wi-Fi settings; started from outside an activity, so in a new task.
        /// </summary>
        public void OpenSettings()
        {
            var intent = new Intent(Settings.ActionWifiSettings);
            intent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }
    }
}
