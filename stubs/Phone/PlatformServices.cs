// The host's part of the stand-in phone: Xamarin.Forms' platform services with a main-thread
// queue, timers and a ticker for animations, and the system resources an Application asks for.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StandIn
{
    class PlatformServices : IPlatformServices
    {
        readonly Phone _phone;

        public PlatformServices(Phone phone)
        {
            _phone = phone;
        }

        public bool IsInvokeRequired => !_phone.OnMainThread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Phone.Post(action, true);

        public Ticker CreateTicker() => new PhoneTicker();

        /// <summary>
        /// The loaded assemblies and the Android head's, whose dependency services the app gets.
        /// </summary>
        public Assembly[] GetAssemblies() =>
            AppDomain.CurrentDomain.GetAssemblies().Append(typeof(WELRIVIA.DependencyServices.ClearCookies).Assembly).Distinct().ToArray();

        public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small or NamedSize.Caption => 12,
            NamedSize.Medium => 16,
            NamedSize.Large or NamedSize.Header => 20,
            NamedSize.Subtitle => 18,
            NamedSize.Title => 24,
            _ => 14,
        };

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            throw new NotSupportedException("The stand-in phone loads no images from the network.");

        public IIsolatedStorageFile GetUserStoreForApplication() =>
            throw new NotSupportedException("The app keeps its files in the documents folder.");

        public void OpenUriAction(Uri uri) => Console.WriteLine($"[phone] open {uri}");

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Phone.Post(() =>
            {
                if (!callback())
                    timer.Dispose();
            }, true), null, interval, interval);
        }

        public void QuitApplication() => Environment.Exit(0);

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
    }

    /// <summary>
    /// Signals the running animations every 16 ms on the main thread.
    /// </summary>
    class PhoneTicker : Ticker
    {
        Timer _timer;

        protected override void EnableTimer()
        {
            _timer = new Timer(_ => Phone.Post(() => SendSignals(), false), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// Sends awaited continuations back to the main thread and counts the running async void
    /// handlers, so that the phone knows when the app has settled.
    /// </summary>
    class MainThreadContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => Phone.Post(() => d(state), true);

        public override void OperationStarted() => Interlocked.Increment(ref Phone.RunningHandlers);

        public override void OperationCompleted() => Interlocked.Decrement(ref Phone.RunningHandlers);
    }
}
