/*
 * Exercises the storage list: adding a storage from a QR code, editing and deleting the selected
 * one, opening its web page from the installer-mode popup, and how blank fields, load failures and
 * missing network are reported. Files is read back to check what was persisted, and a failed open
 * must leave only the root page on App.GlobalNavigation. Environment variables redirect the remote
 * access address and the network state before setup.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace WELRIVIA.Tests
{
    public class StorageTests : PhoneTest
    {
        [Fact]
        public void AddsAStorageByItsQrCode()
        {
            SavedStorage("Zeltweg");
            Start();
            OpenMenu();
            // A known code opens a filled-in form for a new storage; Save stays disabled until a
            // password is typed.
            Scan("<camera_yellow>", "WRV-QR-1003");
            Assert.Contains("Name: [Admont]", Screen);
            Assert.Contains("<Save> (disabled)", Screen);
            Assert.Contains("<Delete> (disabled)", Screen);

            Type("Password:", "pw3");
            Tap("<Save>");

            Assert.Contains("Select storage: 0=Zeltweg | 1=Admont (selected)", Screen);
            // LoadData returns Admont first although the picker lists it second, so saved[0] is
            // the new storage.
            var saved = Files.LoadData();
            Assert.Equal(new[] { "Admont", "Zeltweg" }, saved.Select(s => s.PlantName));
            Assert.Equal(("vpn1003", "service", "pw3"), (saved[0].Vpn, saved[0].UserName, saved[0].Password));
        }

        [Fact]
        public void AnUnknownQrCodeShowsInvalidQrCode()
        {
            Start();
            OpenMenu();
            Scan("<camera_yellow>", "WRV-QR-9999");

            Assert.Contains("Invalid QR code. Scan again.", Screen);
        }

        [Fact]
        public void EditsAndDeletesTheSelectedStorage()
        {
            SavedStorage("Bruck");
            var zeltweg = SavedStorage("Zeltweg");
            Start();
            Tap("<edit_yellow>");
            Assert.Contains("Select a storage first.", Screen);
            // With nothing selected, edit is refused; back dismisses the alert.
            Phone.Run("back");

            Pick("Select storage", 1);
            Tap("<edit_yellow>");
            Type("Name:", "Zeltweg Nord");
            Tap("<Save>");
            Assert.Contains("Select storage: 0=Bruck | 1=Zeltweg Nord (selected)", Screen);
            // The lookup by Id shows that the rename updated the same record instead of adding
            // one.
            Assert.Equal("Zeltweg Nord", Files.LoadData().Single(s => s.Id == zeltweg.Id).PlantName);

            Tap("<edit_yellow>");
            Tap("<Delete>");
            Assert.Contains("Delete selected storage?", Screen);
            // After the delete, the remaining storage becomes the selection.
            Tap("<Yes>");
            Assert.Contains("Select storage: 0=Bruck (selected)", Screen);
            Assert.Equal("Bruck", Assert.Single(Files.LoadData()).PlantName);
        }

        [Fact]
        public void OpensTheStoragesWebPageWithTheEnteredLogin()
        {
            EditZeltwegInInstallerMode();
            Type("User:", "service");
            // The URL carries the typed user "service" while the saved UserName stays "owner", so
            // Open uses the entered values without saving them; cookies are removed and the page
            // finishes loading.
            Tap("<Open>");

            Assert.IsType<WebsiteWrapper>(App.GlobalNavigation.NavigationStack.Last());
            Assert.Contains($"web page: http://127.0.0.1:{HttpPort}/RemoteAccess3XPN/vpn1001/shared/logincheck.php?r=true&u=service&p=pw\nZeltweg Remote access to WRV-1001, logged in as service.", Screen);
            Assert.DoesNotContain("(loading...)", Screen);
            Assert.Contains("[android] all cookies removed", Output);
            Assert.Equal("owner", Files.LoadData()[0].UserName);
        }

        [Fact]
        public void TappingAStoragePagesMailLinkOpensItInTheMailApp()
        {
            EditZeltwegInInstallerMode();
            Tap("<Open>");
            // The mail link goes to the launcher while the web page stays on top, still listing
            // Support as a numbered control.
            Tap("<Support>");

            Assert.Contains("[launcher] open mailto:support@storage-portal.example", Output);
            Assert.IsType<WebsiteWrapper>(App.GlobalNavigation.NavigationStack.Last());
            Assert.Contains("Zeltweg Remote access to WRV-1001", Screen);
            Assert.Matches(@"\[\d+\] <Support>", Screen);
        }

        [Theory]
        [InlineData(false, "Device not reachable.")]
        [InlineData(true, "Timeout reached.")]
        public void AStoragePageThatDoesNotLoadIsClosedWithItsError(bool acceptsWithoutAnswer, string error)
        {
            // When false, the listener is never started, so its FreePort refuses connections and
            // gives "Device not reachable."; when true, it starts on port 0, reads the assigned
            // port from LocalEndpoint, and accepts without answering, giving "Timeout reached."
            // Either way only the root page remains.
            using var server = new TcpListener(IPAddress.Loopback, acceptsWithoutAnswer ? 0 : FreePort());
            if (acceptsWithoutAnswer)
                server.Start();
            Environment.SetEnvironmentVariable("WELRIVIA_REMOTE_ACCESS_URL", $"http://127.0.0.1:{((IPEndPoint)server.LocalEndpoint).Port}/RemoteAccess3XPN");
            EditZeltwegInInstallerMode();
            Tap("<Open>");

            Assert.Contains(error, Screen);
            Assert.Single(App.GlobalNavigation.NavigationStack);
        }

        [Fact]
        public void OpenWithoutNetworkShowsNetworkNotAvailable()
        {
            Environment.SetEnvironmentVariable("WELRIVIA_NETWORK_ACCESS", "None");
            EditZeltwegInInstallerMode();
            Tap("<Open>");

            Assert.Contains("Network not available.", Screen);
            Assert.Single(App.GlobalNavigation.NavigationStack);
        }

        [Fact]
        public void SaveAndOpenStayDisabledWhileAFieldIsBlank()
        {
            EditZeltwegInInstallerMode();

            // Each field is refilled after blanking, so each pass checks one blank field alone,
            // and refilling re-enables both buttons.
            foreach (var field in new[] { "Name:", "User:", "Password:" })
            {
                Type(field, "");
                Assert.Contains("<Save> (disabled)", Screen);
                Assert.Contains("<Open> (disabled)", Screen);
                Type(field, "x");
                Assert.DoesNotContain("(disabled)", Screen);
            }
        }

        [Fact]
        public void SavingUnderTheSameIdOverwritesAndDeletingRemovesTheFile()
        {
            var storage = SavedStorage("Bruck");
            // Saving the changed object under the same Id leaves a single record; deleting removes
            // both the record and its file.
            storage.PlantName = "Bruck Süd";
            Files.SaveStorage(storage);
            Assert.Equal("Bruck Süd", Assert.Single(Files.LoadData()).PlantName);

            Files.DeleteStorage(storage);
            Assert.Empty(Files.LoadData());
            Assert.False(Files.ExistsOnFileSystem(storage));
        }

        /// <summary>
        /// Opens the login popup of a saved storage, Zeltweg, with a valid installer logged in.
        /// </summary>
        void EditZeltwegInInstallerMode()
        {
            Installer("valid@installer.test");
            SavedStorage("Zeltweg");
            Start();
            Pick("Select storage", 0);
            Tap("<edit_yellow>");
        }
    }
}
