/*
 * Shows the terms of use and then the privacy policy as embedded HTML in a web view, moving from
 * one to the other on accept. Declining only shows an error popup and leaves the page unchanged.
 * Accepting the privacy policy records acceptance through FileHelper and raises Confirmed.
 */
using WELRIVIA.Extensions;
using WELRIVIA.Helper;
using WELRIVIA.Resources;
using Rg.Plugins.Popup.Services;
using System;
using System.IO;
using System.Reflection;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;

namespace WELRIVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LegalInformationPage : ContentPage
    {
        public event EventHandler<EventArgs> Confirmed;
        LegalType type;
        string data;

        public LegalInformationPage()
        {
            data = "";
            InitializeComponent();

            // type is not assigned before this line, so it holds the enum's default value, and
            // that value decides the starting document.
            this.Title = type == LegalType.TermsOfUse ? Localization.TermsOfUse : Localization.PrivacyPolicy;
            WebView.Source = new HtmlWebViewSource
            {
                Html = ReadLegalInformation(type)
            };
        }

        async void Decline_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new PopUps.ErrorPopUp(Localization.Error_AcceptLegalInformation));
        }

        void Accept_Clicked(object sender, EventArgs e)
        {
            // The first accept on the terms of use only advances to the privacy policy. Acceptance
            // is recorded on the accept after that.
            if (type == LegalType.TermsOfUse)
            {
                type = LegalType.PrivacyPolicy;
                this.Title = Localization.PrivacyPolicy;
                WebView.Source = new HtmlWebViewSource
                {
                    Html = ReadLegalInformation(type)
                };
            }
            else
            {
                new FileHelper().AcceptLegalInformation();
                Confirmed(this, new EventArgs());
            }
        }

        string ReadLegalInformation(LegalType type)
        {
            var assembly = Assembly.GetExecutingAssembly();
            // Each type maps to a German HTML file, which is read whole from the assembly's
            // embedded resources.
            string path = type == LegalType.TermsOfUse ? "WELRIVIA.Assets.TermsOfUseDE.html" : "WELRIVIA.Assets.PrivacyPolicyDE.html";
            using (Stream stream = assembly.GetManifestResourceStream(path))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
