/*
 * Shows a message in a popup with an Ok button and an optional cancel button. Ok closes the popup
 * and then raises Confirmed, while cancel only closes it.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WELRIVIA.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InformationPopUp : PopupPage
	{
        /// <summary>
        /// The only raise is in the Ok handler, always with true, so subscribers never receive
        /// false from this class.
        /// </summary>
        public event EventHandler<bool> Confirmed;

        /// <summary>
        /// okText replaces the Ok button's text; cancelText shows a second button that closes the
        /// popup without raising Confirmed.
        /// </summary>
		public InformationPopUp(string message, string okText = null, string cancelText = null)
		{
			InitializeComponent ();
            InformationLabel.Text = message;
            if (okText != null)
                OkButton.Text = okText;
            if (cancelText != null)
            {
                CancelButton.Text = cancelText;
                CancelButton.IsVisible = true;
            }
        }

        private async void CancelButton_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        private async void OkButton_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);

            // This runs after PopAsync completes, so handlers run once the popup has been removed.
            Confirmed?.Invoke(this, true);
        }
    }
}
