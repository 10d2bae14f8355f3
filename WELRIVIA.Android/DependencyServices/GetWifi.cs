using Android.Content;
using Android.Net.Wifi;

[assembly: Xamarin.Forms.Dependency(typeof(WELRIVIA.DependencyServices.GetWifi))]
namespace WELRIVIA.DependencyServices
{
    public class GetWifi : IGetWifi
    {
        /// <summary>
        /// The SSID without the quotes Android puts around it; null when not on a Wi-Fi.
        /// </summary>
        public string GetSSID()
        {
            var wifiManager = (WifiManager)Android.App.Application.Context.GetSystemService(Context.WifiService);
            var connectionInfo = wifiManager.ConnectionInfo;
            if (connectionInfo == null || connectionInfo.NetworkId == -1)
                return null;
            return connectionInfo.SSID.Trim('"');
        }
    }
}
