/*
 * Shows one device found by mDNS, with the popup itself as binding context so the XAML reads Data.
 * Cancel closes the popup, and Open closes it and then pushes a WebsiteWrapper for the device's
 * IP.
 */
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms.Xaml;

namespace WELRIVIA.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HandleMDNSStoragePopUp
    {
        public LocalStorageData Data { get; }

        public HandleMDNSStoragePopUp(LocalStorageData data)
        {
            Data = data;
            BindingContext = this;
            InitializeComponent();
        }

        private async void CancelButton_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// Closes this popup and shows the device's own page at its IP.
        /// </summary>
        private async void OpenButton_Clicked(object sender, EventArgs e)
        {
            // Closed first so the device page is not left underneath this popup.
            await PopupNavigation.Instance.PopAsync();
            await App.GlobalNavigation.PushAsync(new WebsiteWrapper(null, false, Data.IP));
        }
    }
}
