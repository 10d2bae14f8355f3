using System;
using Xunit;

namespace WELRIVIA.Tests
{
    public class InstallerTests : PhoneTest
    {
        /// <summary>
        /// Opens the code input through "+", types the email and confirms. Before it types the
        /// password "secret" and saves, it asserts that the password prompt names that email. The
        /// email alone decides the outcome in these tests: the valid, invalid and expired addresses
        /// each lead to a different result.
        /// </summary>
        void LogIn(string email)
        {
            Tap("<add_yellow>");
            Type("User:", email);
            Tap("<OK>");
            Assert.Contains($"Enter QR code password\n{email}", Screen);
            Type("Password:", "secret");
            Tap("<Save>");
        }

        [Fact]
        public void TurnsInstallerModeOnAndShowsTheInstaller()
        {
            Start();
            // The network button is tried first. It must start the Android Wi-Fi settings as a new
            // task while the screen still shows OK as disabled. Back then returns to the menu, and
            // LogIn taps "+" once more itself.
            Tap("<add_yellow>");
            Tap("<network_yellow>");
            Assert.Contains("[android] start activity android.settings.WIFI_SETTINGS (NewTask)", Output);
            Assert.Contains("<OK> (disabled)", Screen);
            Phone.Run("back");
            Tap("<add_yellow>");

            LogIn("valid@installer.test");

            Assert.Contains("Installer mode active for 30 minutes.", Screen);
            Assert.True(Files.InstallerModeActive());
            // The stored installer must hold exactly the email and password typed in LogIn.
            Assert.Equal(("valid@installer.test", "secret"), (Files.GetInstallerData().Email, Files.GetInstallerData().PortalPassword));
            Tap("<information_yellow>");
            // The expiry date is expected 365 days from today, in the current culture's short date
            // form, after the name, email and partner.
            Assert.Contains($"Vera Valid\nvalid@installer.test\nSolar Partner GmbH\n{DateTime.Today.AddDays(365).ToShortDateString()}", Screen);
        }

        /// <summary>
        /// Each email gets its own certificate error, and in neither case is installer mode stored.
        /// </summary>
        [Theory]
        [InlineData("invalid@installer.test", "Certificate not valid.")]
        [InlineData("expired@installer.test", "Certificate expired.")]
        public void LeavesInstallerModeOffWithoutAValidCertificate(string email, string error)
        {
            Start();
            LogIn(email);

            Assert.Contains(error, Screen);
            // Back closes the error, after which neither the main page nor the stored files may
            // show installer mode.
            Phone.Run("back");
            Assert.DoesNotContain("Installer mode active", Screen);
            Assert.False(Files.InstallerModeActive());
        }

        [Fact]
        public void WithoutConnectionShowsNoConnectivity()
        {
            // Points the connectivity check at a port where nothing listens, so tapping "+" must
            // report no internet.
            Environment.SetEnvironmentVariable("WELRIVIA_CONNECTIVITY_URL", $"http://127.0.0.1:{FreePort()}/");
            Start();
            Tap("<add_yellow>");

            Assert.Contains("No connection to the internet.", Screen);
        }

        [Fact]
        public void AsksWhetherToGoOnWhenThePortalIsLostAfterTheCode()
        {
            Start();
            Tap("<add_yellow>");
            Network.Dispose();
            Type("User:", "valid@installer.test");
            Tap("<OK>");
            Assert.Contains("Es ist nicht möglich auf die API zuzugreifen", Screen);

            Tap("<No>");
            Assert.Contains("User: [valid@installer.test]", Screen);
            Tap("<OK>");
            Tap("<Yes>");
            Assert.Contains("Enter QR code password\nvalid@installer.test", Screen);
        }

        [Fact]
        public void StartWarnsOfTheCertificateAndOffersTheHotspotOnWifi()
        {
            // A certificate with 20 days left falls inside the warning window. The SSID setting
            // makes the phone appear to be on Wi-Fi, which shows the hotspot button.
            Installer("expiring@installer.test", certValidDays: 20);
            Environment.SetEnvironmentVariable("WELRIVIA_WIFI_SSID", "HomeNet");
            Start();
            Assert.Contains("Certificate will expire soon.", Screen);
            Tap("<OK>");

            Tap("<Configure WiFi via hotspot>");
            Assert.IsType<WebsiteWrapper>(App.GlobalNavigation.NavigationStack[^1]);
            Assert.Contains($"web page: http://127.0.0.1:{HttpPort}/shared/logincheck.php?r=true&u=installer&p=DEVICE_PASSWORD\nWelriVia configuration", Screen);

            // After back, sleep and resume, the warning must not come again, but the hotspot
            // button is still offered.
            Phone.Run("back");
            Phone.Run("sleep");
            Phone.Run("resume");
            Assert.DoesNotContain("Certificate will expire soon.", Screen);
            Assert.Contains("<Configure WiFi via hotspot>", Screen);
        }

        [Fact]
        public void StartWithAnExpiredCertificateTurnsInstallerModeOff()
        {
            // A validity of -1 days means the certificate ended yesterday. After its message is
            // confirmed, installer mode must be off, both on screen and in the files.
            Installer("expired@installer.test", certValidDays: -1);
            Start();
            Assert.Contains("scan QR code from WelriVia again to update the certificate", Screen);
            Tap("<OK>");

            Assert.DoesNotContain("Installer mode active", Screen);
            Assert.False(Files.InstallerModeActive());
        }

        /// <summary>
        /// Checks the edge of the warning: 0 and 29 days left warn, 30 does not. Installer mode
        /// stays active in all three cases.
        /// </summary>
        [Theory]
        [InlineData(0, true)]
        [InlineData(29, true)]
        [InlineData(30, false)]
        public void StartWarnsOnlyWhenFewerThan30DaysAreLeft(int daysLeft, bool warns)
        {
            Installer("valid@installer.test", certValidDays: daysLeft);
            Start();

            Assert.Equal(warns, Screen.Contains("Certificate will expire soon."));
            Assert.True(Files.InstallerModeActive());
        }

        /// <summary>
        /// The button shows only when installer mode and a Wi-Fi SSID are both present. A null SSID
        /// clears the setting.
        /// </summary>
        [Theory]
        [InlineData(true, "HomeNet", true)]
        [InlineData(true, null, false)]
        [InlineData(false, "HomeNet", false)]
        public void HotspotButtonShowsOnlyInInstallerModeOnWifi(bool installerMode, string ssid, bool shown)
        {
            if (installerMode)
                Installer("valid@installer.test");
            Environment.SetEnvironmentVariable("WELRIVIA_WIFI_SSID", ssid);
            Start();
            Phone.Run("resume");

            Assert.Equal(shown, Screen.Contains("Configure WiFi via hotspot"));
        }
    }
}
