/*
 * Starts without stored consent, declines once to get the warning, then accepts the terms and the
 * privacy policy to reach the main page. A later start with the same documents folder opens the
 * main page directly, because the earlier acceptance was kept.
 */
using Xunit;

namespace WELRIVIA.Tests
{
    public class LegalConsentTests : PhoneTest
    {
        [Fact]
        public void FirstStartAsksForConsentOnceThenOpensTheMainPage()
        {
            Start(legalAccepted: false);
            Assert.Contains("==== Terms of use ====", Screen);
            Assert.Contains("web page: Nutzungsbedingungen", Screen);

            Tap("<Decline>");
            Assert.Contains("Please accept terms of use and privacy policy before", Screen);
            Tap("<OK>");

            Tap("<Accept>");
            Assert.Contains("web page: Datenschutzerklärung", Screen);
            Tap("<Accept>");
            Assert.Contains("<Login>", Screen);

            // Start(false) skips AcceptLegalInformation, so only the acceptance saved by the taps
            // above can skip the terms here.
            Start(legalAccepted: false);
            Assert.Contains("<Login>", Screen);
            Assert.DoesNotContain("Terms of use", Screen);
        }
    }
}
