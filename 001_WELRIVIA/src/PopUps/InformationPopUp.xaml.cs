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
        /// Raised only with true, after the popup is gone.
        /// </summary>
        public event EventHandler<bool> Confirmed;

		public InformationPopUp(string message)
		{
			InitializeComponent ();
            InformationLabel.Text = message;
        }

        private async void OkButton_Clicked(object sender, EventArgs e)
        {
            // Pop first so the close animation finishes before handlers run; a handler that pushes
            // another popup would otherwise stack above this one.
            await PopupNavigation.Instance.PopAsync(true);

            Confirmed?.Invoke(this, true);
        }
    }
}
