/*
 * Shows a popup holding the given error message; tapping OK closes the popup and then notifies
 * subscribers.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WELRIVIA.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorPopUp : PopupPage
    {
        public event EventHandler OkButtonClicked;
        public ErrorPopUp(string message)
        {
            InitializeComponent();
            ErrorLabel.Text = message;
        }
        async void OkButton_Clicked(object sender, EventArgs e)
        {
            // The animated pop is awaited first, so OkButtonClicked handlers run only after the
            // popup has closed.
            await PopupNavigation.Instance.PopAsync(true);
            OkButtonClicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
