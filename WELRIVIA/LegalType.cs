/*
 * Lists two kinds of legal text: terms of use and privacy policy.
 */
namespace WELRIVIA
{
    public enum LegalType
    {
        TermsOfUse,
        PrivacyPolicy
    }
}
