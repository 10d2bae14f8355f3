/*
 * Shows a hint and mail address in a popup, collects a password through bindings to itself, and on
 * save passes it to PasswordSaved subscribers and then closes.
 */
using WELRIVIA.Events;
using WELRIVIA.Resources;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WELRIVIA.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordPopUp
    {
        public event EventHandler<PasswordEventArgs> PasswordSaved;

        public string Password { get; set; }

        public PasswordPopUp(string mailAddress, string additionalHint = null)
        {
            InitializeComponent();
            // Making the page its own binding context lets the page's bindings read and write
            // Password.
            BindingContext = this;
            InformationLabel.Text = Localization.Hint_PortalPassword + "\n" + mailAddress;
            if (additionalHint != null)
            {
                InformationLabel.Text += "\n" + additionalHint;
            }
        }

        private async void SaveButton_Clicked(object sender, EventArgs e)
        {
            // Password is still null here unless a binding or a caller has set it.
            PasswordSaved.Invoke(this, new PasswordEventArgs { Password = Password });
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
