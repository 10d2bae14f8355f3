using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WELRIVIA.Helper;
using Xunit;

namespace WELRIVIA.Tests
{
    public class NetworkTests : PhoneTest
    {
        [Fact]
        public void FindsDevicesOnTheLocalNetworkAndOpensOne()
        {
            Start();
            OpenMenu();
            Tap("<network_yellow>");
            Assert.Contains("WelriVia Garage / 127.0.0.2", Screen);
            Assert.Contains("WelriVia Cellar / 127.0.0.3", Screen);

            Tap("<Scan available devices>");
            Tap("WelriVia Shed");
            Assert.Contains("127.0.0.1", Screen);
            Tap("<Open>");

            // The device's page at http://127.0.0.1/shared/logincheck.php is served by nothing.
            Assert.Contains("Device not reachable.", Screen);
            // When the device page can't be reached, only the main page stays on the navigation
            // stack.
            Assert.Single(App.GlobalNavigation.NavigationStack);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SaysSoWhenNoDeviceAnswersOrTheScanFails(bool scanFails)
        {
            // Nothing answers at a free port, and a query to port 0 can't be sent.
            Environment.SetEnvironmentVariable("WELRIVIA_MDNS_ADDRESS", $"127.0.0.1:{(scanFails ? 0 : FreePort())}");
            Start();
            OpenMenu();
            Tap("<network_yellow>");

            // In both cases the message appears and the scan button is enabled again for another
            // try.
            Assert.Contains("No WelriVia device found.", Screen);
            Assert.Contains("<Scan available devices>", Screen);
            Assert.DoesNotContain("(disabled)", Screen);
        }

        [Fact]
        public void ListsADeviceThatLacksATxtKey()
        {
            var data = Path.Combine(Home, "data.json");
            File.WriteAllText(data, File.ReadAllText(DataFile).Replace(", \"artno\": \"WRV-20\"", ""));
            Network.Dispose();
            Network = new StandIn.StandInNetwork(data, HttpPort, 0);
            Environment.SetEnvironmentVariable("WELRIVIA_MDNS_ADDRESS", $"127.0.0.1:{Network.MdnsPort}");
            Start();
            OpenMenu();
            Tap("<network_yellow>");

            Assert.Contains("WelriVia Cellar / 127.0.0.3", Screen);
        }

        /// <summary>
        /// Runs the call on a pool thread and blocks on Result, so an exception from the call
        /// arrives wrapped in an AggregateException.
        /// </summary>
        static T Call<T>(Func<Task<T>> call) => Task.Run(call).Result;

        /// <summary>
        /// The portal URL must be set before Start so the new ApiHelper works against the scripted
        /// server.
        /// </summary>
        ApiHelper PortalAt(ScriptedServer server)
        {
            Environment.SetEnvironmentVariable("WELRIVIA_PORTAL_URL", server.Url);
            Start();
            return new ApiHelper();
        }

        [Fact]
        public void GetVpnEscapesThePercentSign()
        {
            using var server = new ScriptedServer(200, "{\"Success\":true,\"Vpn\":\"vpn1001\"}");
            var api = PortalAt(server);

            Assert.Equal("vpn1001", Call(() => api.GetVPN("WRV%SN1001")).Vpn);
            // A "%" in the serial must reach the server escaped as "%25".
            Assert.EndsWith("?getVPN=WRV%25SN1001", server.LastRequest);
        }

        [Fact]
        public void AFailedRequestShowsServerNotAvailable()
        {
            using var server = new ScriptedServer(500, "");
            var api = PortalAt(server);

            // Status 500 gives a null result together with a message on the screen.
            Assert.Null(Call(() => api.GetVPN("WRV-QR-1001")));
            Assert.Contains("Server not available.", Screen);
        }

        [Fact]
        public void AnUnreadableAnswerShowsUnknownError()
        {
            using var server = new ScriptedServer(200, "<html>maintenance</html>");
            var api = PortalAt(server);

            // A 200 answer whose body isn't the expected JSON also gives null, but with a
            // different message.
            Assert.Null(Call(() => api.GetVPN("WRV-QR-1001")));
            Assert.Contains("Unknown error.", Screen);
        }

        [Fact]
        public void RegisterDeviceGivesAnEmptyResultWhenTheRequestFails()
        {
            using var server = new ScriptedServer(503, "");
            var api = PortalAt(server);

            // With status 503 the result is not null but has both Success and Register false.
            var result = Call(() => api.RegisterDevice(new InstallerData { Email = "valid@installer.test", PortalPassword = "secret" }, "SN1001"));
            Assert.False(result.Success);
            Assert.False(result.Register);
            Assert.Contains("Server not available.", Screen);
        }

        [Fact]
        public void CheckInstallerKeepsTheStoredLogin()
        {
            Start();
            var installer = new InstallerData { Email = "valid@installer.test", PortalPassword = "secret" };

            // CheckInstaller must return the same object, with the name and certificate filled in
            // from the portal and the email and password left unchanged.
            var checkedInstaller = Call(() => new ApiHelper().CheckInstaller(installer));
            Assert.Same(installer, checkedInstaller);
            Assert.Equal(("valid@installer.test", "secret", "Vera", true), (installer.Email, installer.PortalPassword, installer.FirstName, installer.CertValid));
        }

        [Fact]
        public void CheckConnectivityIsFalseWhenNothingAnswers()
        {
            // Nothing listens at a free port, so the connectivity check must give false.
            Environment.SetEnvironmentVariable("WELRIVIA_CONNECTIVITY_URL", $"http://127.0.0.1:{FreePort()}/");
            Start();

            Assert.False(Call(() => new ApiHelper().CheckConnectivity()));
        }
    }
}
