using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Net.Wifi;
using Zeroconf;

[assembly: Xamarin.Forms.Dependency(typeof(WELRIVIA.DependencyServices.GetMDNS))]
namespace WELRIVIA.DependencyServices
{
    public class GetMDNS : IGetMDNS
    {
        /// <summary>
        /// Android drops multicast packets unless a multicast lock is held, so one is held while
        /// the scan runs.
        /// </summary>
        public async Task<IReadOnlyList<IZeroconfHost>> GetAvailableLocalControllers()
        {
            var wifiManager = (WifiManager)Android.App.Application.Context.GetSystemService(Context.WifiService);
            var multicastLock = wifiManager.CreateMulticastLock("WELRIVIA");
            multicastLock.Acquire();
            try
            {
                return await ZeroconfResolver.ResolveAsync("_welrivia._tcp.local.");
            }
            finally
            {
                multicastLock.Release();
            }
        }
    }
}
