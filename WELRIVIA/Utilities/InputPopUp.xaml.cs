using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using System;
using WELRIVIA.DependencyServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WELRIVIA.Utilities
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InputPopUp
    {
        /// <summary>
        /// Raised by Ok, with the spinner running, once an installation code is entered.
        /// </summary>
        public event EventHandler WiFiSettingsDone;

        public string InstallationCode { get; set; }

        /// <summary>
        /// The popup navigation, so that callers can close this popup.
        /// </summary>
        public IPopupNavigation PopupPage => PopupNavigation.Instance;

        public InputPopUp()
        {
            InitializeComponent();
            // Needed for the entry's two-way binding to InstallationCode.
            BindingContext = this;
            InstallationCodeEntry.TextChanged += (s, e) => OkButton.IsEnabled = !String.IsNullOrWhiteSpace(InstallationCodeEntry.Text);
        }

        public void SetLoadingSpinner(bool active)
        {
            LoadingSpinner.IsRunning = active;
        }

        private void SettingsButton_Clicked(object sender, EventArgs e)
        {
            DependencyService.Get<ISettingsService>().OpenSettings();
        }

        private void OkButton_Clicked(object sender, EventArgs e)
        {
            SetLoadingSpinner(true);
            WiFiSettingsDone?.Invoke(this, EventArgs.Empty);
        }
    }
}
