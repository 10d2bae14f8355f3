// Stand-in for the Android APIs that the Android head calls (Android can't run here), and the
// activity lifecycle through which the stand-in phone starts the head's MainActivity. The Wi-Fi
// network the phone is on comes from the setting WELRIVIA_WIFI_SSID (unset: not on Wi-Fi);
// what would change the device (cookies, activities, locks) is reported on standard output.
using System;
using Android.Content;
using Android.Net.Wifi;

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>
        /// The resource ids are the ones compiled into Resource.designer.cs; nothing to update.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.App
{
    public static class Application
    {
        public static Context Context { get; } = new Context();
    }

    /// <summary>
    /// Marks an activity for the manifest; MainLauncher is the one the launcher starts.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    /// <summary>
    /// A screen of the app; the system moves it through its lifecycle by an Instrumentation.
    /// </summary>
    public class Activity : Context
    {
        protected internal virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnRestart()
        {
        }

        protected internal virtual void OnStop()
        {
        }
    }

    /// <summary>
    /// The system's calls of an activity's lifecycle methods.
    /// </summary>
    public class Instrumentation
    {
        public void CallActivityOnCreate(Activity activity, Android.OS.Bundle icicle) => activity.OnCreate(icicle);

        public void CallActivityOnStart(Activity activity) => activity.OnStart();

        public void CallActivityOnRestart(Activity activity) => activity.OnRestart();

        public void CallActivityOnStop(Activity activity) => activity.OnStop();
    }
}

namespace Android.OS
{
    /// <summary>
    /// An activity's saved state; the stand-in phone never saves any, so it is always empty.
    /// </summary>
    public class Bundle
    {
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000
    }

    public class Context
    {
        public const string WifiService = "wifi";

        public object GetSystemService(string name) => name == WifiService ? new WifiManager() : null;

        public void StartActivity(Intent intent)
        {
            Console.WriteLine($"[android] start activity {intent.Action} ({intent.Flags})");
        }
    }

    public class Intent
    {
        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }
        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionWifiSettings = "android.settings.WIFI_SETTINGS";
    }
}

namespace Android.Net.Wifi
{
    public class WifiManager
    {
        /// <summary>
        /// As on Android: the SSID in quotes, and network id -1 when not connected.
        /// </summary>
        public WifiInfo ConnectionInfo
        {
            get
            {
                var ssid = Environment.GetEnvironmentVariable("WELRIVIA_WIFI_SSID");
                return string.IsNullOrEmpty(ssid)
                    ? new WifiInfo { SSID = "<unknown ssid>", NetworkId = -1 }
                    : new WifiInfo { SSID = $"\"{ssid}\"", NetworkId = 1 };
            }
        }

        public MulticastLock CreateMulticastLock(string tag) => new MulticastLock(tag);

        /// <summary>
        /// Lets multicast packets through the Wi-Fi filter on a phone; here nothing filters them.
        /// </summary>
        public class MulticastLock
        {
            internal MulticastLock(string tag)
            {
            }

            public void Acquire()
            {
            }

            public void Release()
            {
            }
        }
    }

    public class WifiInfo
    {
        public string SSID { get; set; }
        public int NetworkId { get; set; }
    }
}

namespace Android.Webkit
{
    public class CookieManager
    {
        public static CookieManager Instance { get; } = new CookieManager();

        public void RemoveAllCookie()
        {
            Console.WriteLine("[android] all cookies removed");
        }
    }
}
