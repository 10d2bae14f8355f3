/*
 * Drives the phone app through a storage's login popup and checks device registration with the
 * portal: a first scan registers, a repeat is recognised, a code without the prefix is refused, an
 * unreachable portal queues the serial until resume, and rejections surface as messages. Queue
 * tests seed the queue with Files.AddDeviceToQueue, redirect the portal through environment
 * variables and answer the prompt that Start raises.
 */
using System;
using System.Linq;
using Xunit;

namespace WELRIVIA.Tests
{
    public class RegistrationTests : PhoneTest
    {
        /// <summary>
        /// Sets up installer data and one storage before Start, picks that storage and checks that
        /// the login popup shows it before the caller scans.
        /// </summary>
        void OpenLogin(string installerEmail, string serial = "SN1001", string password = "secret")
        {
            Installer(installerEmail, password: password);
            SavedStorage("Zeltweg", serial: serial);
            Start();
            Pick("Select storage", 0);
            Tap("<Login>");
            Assert.Contains("Name: [Zeltweg]", Screen);
        }

        [Fact]
        public void RegistersEachScannedDeviceThenKnowsItIsRegistered()
        {
            OpenLogin("valid@installer.test");
            Scan("<Scan QR code>", "WRV%SN1001");
            Assert.Contains("Device registered successfully.", Screen);
            Tap("<OK>");

            Assert.Contains("Name: [Zeltweg]", Screen);
            // The same serial scanned again after OK must be reported as already registered.
            Scan("<Scan QR code>", "WRV%SN1001");
            Assert.Contains("Device already registered.", Screen);
            Tap("<OK>");

            Scan("<Scan QR code>", "WRV%SN1003");
            Assert.Contains("Device registered successfully.", Screen);
            Assert.Contains("[portal] registered SN1003 for valid@installer.test", Output);
        }

        [Fact]
        public void LoginAsksForASelectionThenOpensTheSelectedStorageEvenBesideOneOfTheSameName()
        {
            SavedStorage("Zeltweg");
            var second = SavedStorage("Zeltweg Nord");
            // Name is changed and the storage saved again, yet the popup still shows "Zeltweg
            // Nord", so Name is not the text that popup displays.
            second.Name = "WRV-Zeltweg";
            Files.SaveStorage(second);
            Start();
            // With two saved storages and none picked, Login is refused.
            Tap("<Login>");
            Assert.Contains("Select a storage first.", Screen);
            Tap("<OK>");

            Pick("Select storage", 1);
            Tap("<Login>");
            Assert.Contains("Name: [Zeltweg Nord]", Screen);
        }

        [Fact]
        public void ACodeWithoutASerialIsRefusedAndNotQueued()
        {
            OpenLogin("valid@installer.test");
            // With the network cut, a well-formed code would be queued; this one lacks the WRV%
            // prefix and is refused first.
            Network.Dispose();
            Scan("<Scan QR code>", "SN1003");

            Assert.Contains("Invalid QR code. Scan again.", Screen);
            Assert.Empty(Files.GetQueuedDevicesForRegistration());
        }

        [Fact]
        public void QueuesTheDeviceWhileThePortalIsUnreachableAndRegistersItOnResume()
        {
            OpenLogin("valid@installer.test", serial: "SN1003");
            Network.Dispose();
            Scan("<Scan QR code>", "WRV%SN1003");
            Assert.Contains("Device added to WelriVia registration queue.", Screen);
            Assert.Equal(new[] { "SN1003" }, Files.GetQueuedDevicesForRegistration());
            Tap("<OK>");

            // A fresh network plus a sleep and resume cycle makes the app offer the queue; Yes
            // registers SN1003 and empties it.
            Network = new StandIn.StandInNetwork(DataFile, HttpPort, 0);
            Phone.Run("sleep");
            Phone.Run("resume");
            Assert.Contains("Registered devices available in queue.", Screen);
            Tap("<Yes>");

            Assert.Contains("Number of devices successfully registered: 1", Screen);
            Assert.Empty(Files.GetQueuedDevicesForRegistration());
        }

        [Fact]
        public void ScanWithACertificateThatIsNotValidSaysSo()
        {
            // Only the email differs from the passing scan, and the scan ends in the certificate
            // message.
            OpenLogin("invalid@installer.test");
            Scan("<Scan QR code>", "WRV%SN1001");

            Assert.Contains("Certificate not valid.", Screen);
        }

        [Fact]
        public void AWrongPasswordAsksForANewOneAndStoresIt()
        {
            // The saved password "old" is rejected, and the one typed afterwards replaces it in
            // the stored installer data.
            OpenLogin("valid@installer.test", password: "old");
            Scan("<Scan QR code>", "WRV%SN1001");
            Assert.Contains("Invalid credentials.", Screen);
            Tap("<OK>");

            Assert.Contains("Please try again afterwards.", Screen);
            Type("Password:", "secret");
            Tap("<Save>");
            Assert.Equal("secret", Files.GetInstallerData().PortalPassword);
        }

        [Fact]
        public void TheQueueKeepsOneEntryPerSerial()
        {
            Files.AddDeviceToQueue("SN1001");
            Files.AddDeviceToQueue("SN1001");
            Files.AddDeviceToQueue("SN1003");

            // The result is sorted before comparing because queue order is not asserted.
            Assert.Equal(new[] { "SN1001", "SN1003" }, Files.GetQueuedDevicesForRegistration().OrderBy(serial => serial));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AQueuedDeviceStaysQueuedWhenThePortalGivesNoAnswer(bool portalAnswersEmpty)
        {
            // True serves status 200 with an empty body; false points at a FreePort address that
            // nothing listens on. Both cases keep SN1003 queued.
            using var portal = new ScriptedServer(200, "");
            Environment.SetEnvironmentVariable("WELRIVIA_PORTAL_URL", portalAnswersEmpty ? portal.Url : $"http://127.0.0.1:{FreePort()}/");
            Installer("valid@installer.test");
            Files.AddDeviceToQueue("SN1003");
            Start();
            Tap("<Yes>");

            Assert.Contains("Invalid credentials.", Screen);
            Assert.Equal(new[] { "SN1003" }, Files.GetQueuedDevicesForRegistration());
        }

        [Fact]
        public void TheFirstFailedRegistrationStopsTheQueue()
        {
            // Both URLs share this server, so Requests counts connectivity and portal calls
            // together; the count stays at 2 while both serials remain queued.
            using var portal = new ScriptedServer(200, "{\"Success\":true,\"CertValid\":false}");
            Environment.SetEnvironmentVariable("WELRIVIA_PORTAL_URL", portal.Url);
            Environment.SetEnvironmentVariable("WELRIVIA_CONNECTIVITY_URL", portal.Url);
            Installer("valid@installer.test");
            Files.AddDeviceToQueue("SN1001");
            Files.AddDeviceToQueue("SN1003");
            Start();
            Tap("<Yes>");

            Assert.Contains("Certificate not valid.", Screen);
            Assert.Equal(2, Files.GetQueuedDevicesForRegistration().Count);
            Assert.Equal(2, portal.Requests);
        }
    }
}
