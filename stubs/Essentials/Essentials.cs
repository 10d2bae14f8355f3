// Stand-in for Xamarin.Essentials, whose netstandard build throws off-device: the network access
// comes from the setting WELRIVIA_NETWORK_ACCESS (Internet unless it is "None"), the version is
// that of the app's assembly (WELRIVIA), and Launcher only reports the address it would open.
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess =>
            Environment.GetEnvironmentVariable("WELRIVIA_NETWORK_ACCESS") == "None" ? NetworkAccess.None : NetworkAccess.Internet;
    }

    public static class AppInfo
    {
        public static string VersionString =>
            Assembly.Load(new AssemblyName("WELRIVIA")).GetName().Version.ToString(3);
    }

    public static class Platform
    {
        /// <summary>
        /// On Android this keeps the current activity for the APIs that need one; the stand-in's
        /// APIs need none.
        /// </summary>
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
        {
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine($"[launcher] open {uri}");
            return Task.CompletedTask;
        }
    }
}
