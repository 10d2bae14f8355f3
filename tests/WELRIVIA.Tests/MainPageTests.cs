/*
 * Checks the main page: saved storages are listed by plant name with the app version, the
 * installer line appears only in installer mode, and the logo's turning sun animates, hides by
 * itself and runs its full time again after a second tap.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using Xunit;

namespace WELRIVIA.Tests
{
    public class MainPageTests : PhoneTest
    {
        [Fact]
        public void ListsSavedStoragesByPlantNameWithTheVersion()
        {
            SavedStorage("Zeltweg");
            SavedStorage("Admont");
            SavedStorage("Bruck");
            Start();

            // The storages were saved as Zeltweg, Admont, Bruck, yet the picker lists them
            // alphabetically by plant name.
            Assert.Contains("Select storage: 0=Admont | 1=Bruck | 2=Zeltweg", Screen);
            Assert.Contains("1.0.0", Screen);
            Assert.DoesNotContain("Installer mode active", Screen);
        }

        [Fact]
        public void ShowsTheInstallerModeLineOnlyInInstallerMode()
        {
            Installer("valid@installer.test");
            Start();

            Assert.Contains("Installer mode active for 30 minutes.", Screen);
        }

        [Fact]
        public void TappingTheLogoShowsTheTurningSunUntilItHides()
        {
            Start();
            Tap("<MITAVIA_Logo>");
            var first = Regex.Match(Screen, @"EasterEgg sun, turned (\d+)");
            Assert.True(first.Success, Screen);
            // After 300 ms the reported turn must differ from the first one, which proves the sun
            // is animating.
            Phone.Settle(300);
            Assert.NotEqual(first.Value, Regex.Match(Screen, @"EasterEgg sun, turned (\d+)").Value);

            // Polls every 200 ms for up to 15 seconds until the sun and its text are gone.
            var clock = Stopwatch.StartNew();
            while (Screen.Contains("EasterEgg") && clock.ElapsedMilliseconds < 15000)
                Phone.Settle(200);
            Assert.DoesNotContain("EasterEgg", Screen);
            Assert.DoesNotContain("Leeeet the sun shine", Screen);

            // A second tap shows the sun as long again, not cut short by the first tap's timer.
            Tap("<MITAVIA_Logo>");
            // 1.5 seconds after the second tap the sun must still be shown.
            clock.Restart();
            while (clock.ElapsedMilliseconds < 1500)
                Phone.Settle(100);
            Assert.Contains("EasterEgg", Screen);
        }
    }
}
