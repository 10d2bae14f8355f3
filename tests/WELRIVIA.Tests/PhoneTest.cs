using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using StandIn;
using WELRIVIA;
using WELRIVIA.Helper;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WELRIVIA.Tests
{
    /// <summary>
    /// Each test gets its own documents folder and stand-in network, and drives the app on the
    /// stand-in phone as a user would.
    /// </summary>
    public abstract class PhoneTest : IDisposable
    {
        protected readonly string Home = Directory.CreateTempSubdirectory("welrivia-").FullName;
        protected readonly int HttpPort = FreePort();
        protected StandInNetwork Network;
        protected Phone Phone;
        readonly StringWriter _output = new StringWriter();

        protected PhoneTest()
        {
            // The tests themselves hold pool threads while the phone runs its main thread, so
            // timers and network callbacks need threads of their own.
            ThreadPool.SetMinThreads(8, 8);
            Environment.SetEnvironmentVariable("HOME", Home);
            Directory.CreateDirectory(Path.Combine(Home, "Documents", "Admin"));
            Directory.CreateDirectory(Path.Combine(Home, "Documents", "StoredStorages"));
            Network = new StandInNetwork(DataFile, HttpPort, 0);
            Environment.SetEnvironmentVariable("WELRIVIA_PORTAL_URL", $"http://127.0.0.1:{HttpPort}/api/appv1");
            Environment.SetEnvironmentVariable("WELRIVIA_CONNECTIVITY_URL", $"http://127.0.0.1:{HttpPort}/");
            Environment.SetEnvironmentVariable("WELRIVIA_MDNS_ADDRESS", $"127.0.0.1:{Network.MdnsPort}");
            Environment.SetEnvironmentVariable("WELRIVIA_REMOTE_ACCESS_URL", $"http://127.0.0.1:{HttpPort}/RemoteAccess3XPN");
            Environment.SetEnvironmentVariable("WELRIVIA_HOTSPOT_ADDRESS", $"127.0.0.1:{HttpPort}");
            Environment.SetEnvironmentVariable("WELRIVIA_NETWORK_ACCESS", null);
            Environment.SetEnvironmentVariable("WELRIVIA_WIFI_SSID", null);
            Console.SetOut(_output);
        }

        protected static string DataFile => Path.Combine(AppContext.BaseDirectory, "data.json");

        protected FileHelper Files => new FileHelper();

        /// <summary>
        /// What the stand-ins reported on standard output.
        /// </summary>
        protected string Output => _output.ToString();

        protected string Screen => Phone.Screen();

        /// <summary>
        /// Starts the app; by default with the legal information already accepted.
        /// </summary>
        protected void Start(bool legalAccepted = true)
        {
            if (legalAccepted)
                Files.AcceptLegalInformation();
            Phone = new Phone();
        }

        protected void Tap(string control) => Phone.Run($"tap {Number(control)}");

        protected void Type(string entry, string text) => Phone.Run($"type {Number(entry)} {text}");

        protected void Pick(string picker, int index) => Phone.Run($"pick {Number(picker)} {index}");

        /// <summary>
        /// Taps a control with the camera seeing the given code.
        /// </summary>
        protected void Scan(string control, string code)
        {
            Console.SetIn(new StringReader(code + "\n"));
            Tap(control);
        }

        /// <summary>
        /// Opens the "+" menu, closing what its expansion brings up (the installer's code input).
        /// </summary>
        protected void OpenMenu()
        {
            Tap("<add_yellow>");
            Phone.Run("back");
        }

        protected int Number(string control)
        {
            var screen = Screen;
            var match = Regex.Match(screen, $@"^\[(\d+)\] .*{Regex.Escape(control)}", RegexOptions.Multiline);
            Assert.True(match.Success, $"No control '{control}' on the screen:\n{screen}");
            return int.Parse(match.Groups[1].Value);
        }

        protected StorageData SavedStorage(string plantName, string vpn = "vpn1001", string serial = "SN1001")
        {
            var storage = new StorageData { Name = "WRV-" + plantName, PlantName = plantName, UserName = "owner", Password = "pw", Vpn = vpn, StorageSerial = serial, Success = true };
            Files.SaveStorage(storage);
            return storage;
        }

        protected InstallerData Installer(string email, int certValidDays = 365, string password = "secret")
        {
            var installer = new InstallerData { Email = email, PortalPassword = password, FirstName = "Vera", LastName = "Valid", Partner = "Solar Partner GmbH", CertValid = true, CertValidUntil = DateTime.Today.AddDays(certValidDays), Success = true };
            Files.SetInstallerMode(installer);
            return installer;
        }

        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Network?.Dispose();
        }
    }
}
