/*
 * Shows a popup with a caller-supplied message and reports the answer through Confirmed or
 * Declined. Each button handler first pops the top popup, then raises its event with an empty
 * StorageEventArgs, so subscribers run after the popup closes.
 */
using WELRIVIA.Events;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WELRIVIA.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmPopUp : PopupPage
    {
        public event EventHandler<StorageEventArgs> Confirmed;
        public event EventHandler<StorageEventArgs> Declined;

        public ConfirmPopUp(string message)
        {
            InitializeComponent();
            // MessageLabel is defined in the XAML and exists only after InitializeComponent has
            // run.
            MessageLabel.Text = message;
        }

        async void YesButton_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
            Confirmed?.Invoke(this, new StorageEventArgs());
        }

        private async void NoButton_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
            Declined?.Invoke(this, new StorageEventArgs());
        }
    }
}
