/*
 * Edits one StorageData record holding a plant name, user name and password. The open and save
 * buttons are enabled only while all three entries hold non-whitespace text, and delete is enabled
 * only when the record already exists on the file system. Opening checks for internet access, then
 * navigates to a WebsiteWrapper built from the trimmed entries and closes the popup. Saving writes
 * the trimmed values into Data, persists them, raises StorageSaved, closes the popup and then
 * raises OkButtonClicked. Deleting first asks for confirmation through a second popup.
 */
using System;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using WELRIVIA.Helper;
using WELRIVIA.Resources;
using Xamarin.Essentials;
using WELRIVIA.Exceptions;
using WELRIVIA.Events;

namespace WELRIVIA.PopUps
{
    public partial class DevicePopUp : PopupPage
    {
        /// <summary>
        /// Raised after FileHelper has written the record, before the popup is closed.
        /// </summary>
        public event EventHandler<StorageEventArgs> StorageSaved;
        /// <summary>
        /// Raised only after the user confirms and the record has been deleted.
        /// </summary>
        public event EventHandler<StorageEventArgs> StorageDeleted;
        public event EventHandler ScanButtonClicked;
        /// <summary>
        /// Raised after the popup has been popped, so handlers run with this page already closed;
        /// it carries the same Data instance as StorageSaved.
        /// </summary>
        public event EventHandler<StorageEventArgs> OkButtonClicked;

        /// <summary>
        /// Save changes this object in place, while Open builds a separate record and takes only
        /// Vpn from it.
        /// </summary>
        public StorageData Data { get; set; }
        public bool InstallerModeActive { get; set; }
        public GridLength InstallerModeRowHeight { get; set; }

        public DevicePopUp(StorageData data, bool installerModeActive)
        {
            InstallerModeActive = installerModeActive;
            // Star height 1 in installer mode and 0 otherwise, so a row bound to this collapses
            // when the mode is off.
            InstallerModeRowHeight = new GridLength(InstallerModeActive ? 1 : 0, GridUnitType.Star);
            Data = data;
            // These are plain auto-properties with no change notification, so they are assigned
            // before InitializeComponent builds the XAML bindings.
            BindingContext = this;

            InitializeComponent();

            // Open and save need all three fields to hold non-whitespace text. For example, a name
            // and user with a password of only spaces keeps both disabled. The three handlers
            // below repeat this check on every edit.
            OpenStorageButton.IsEnabled = !String.IsNullOrWhiteSpace(StorageNameEntry.Text) && !String.IsNullOrWhiteSpace(UserEntry.Text) && !String.IsNullOrWhiteSpace(PasswordEntry.Text);
            SaveStorageButton.IsEnabled = !String.IsNullOrWhiteSpace(StorageNameEntry.Text) && !String.IsNullOrWhiteSpace(UserEntry.Text) && !String.IsNullOrWhiteSpace(PasswordEntry.Text);
            // Checked once here and not re-evaluated while the user types.
            DeleteStorageButton.IsEnabled = new FileHelper().ExistsOnFileSystem(data);

            StorageNameEntry.TextChanged += (s, e) =>
            {
                OpenStorageButton.IsEnabled = !String.IsNullOrWhiteSpace(StorageNameEntry.Text) && !String.IsNullOrWhiteSpace(UserEntry.Text) && !String.IsNullOrWhiteSpace(PasswordEntry.Text);
                SaveStorageButton.IsEnabled = !String.IsNullOrWhiteSpace(StorageNameEntry.Text) && !String.IsNullOrWhiteSpace(UserEntry.Text) && !String.IsNullOrWhiteSpace(PasswordEntry.Text);
            };

            UserEntry.TextChanged += (s, e) =>
            {
                OpenStorageButton.IsEnabled = !String.IsNullOrWhiteSpace(StorageNameEntry.Text) && !String.IsNullOrWhiteSpace(UserEntry.Text) && !String.IsNullOrWhiteSpace(PasswordEntry.Text);
                SaveStorageButton.IsEnabled = !String.IsNullOrWhiteSpace(StorageNameEntry.Text) && !String.IsNullOrWhiteSpace(UserEntry.Text) && !String.IsNullOrWhiteSpace(PasswordEntry.Text);
            };

            PasswordEntry.TextChanged += (s, e) =>
            {
                OpenStorageButton.IsEnabled = !String.IsNullOrWhiteSpace(StorageNameEntry.Text) && !String.IsNullOrWhiteSpace(UserEntry.Text) && !String.IsNullOrWhiteSpace(PasswordEntry.Text);
                SaveStorageButton.IsEnabled = !String.IsNullOrWhiteSpace(StorageNameEntry.Text) && !String.IsNullOrWhiteSpace(UserEntry.Text) && !String.IsNullOrWhiteSpace(PasswordEntry.Text);
            };
        }

        private async void DeleteButton_Clicked(object sender, EventArgs e)
        {
            ConfirmPopUp confirmPopUp = new ConfirmPopUp(Localization.Confirm_DeleteStorage);
            // Deleting, raising the event and closing happen only in this handler, so cancelling
            // the confirmation leaves the record untouched.
            confirmPopUp.Confirmed += (o, a) => 
            {
                new FileHelper().DeleteStorage(Data);
                StorageDeleted?.Invoke(this, new StorageEventArgs() { StorageData = Data });
                PopupNavigation.Instance.PopAsync();
            };
            await PopupNavigation.Instance.PushAsync(confirmPopUp);
        }

        private async void OpenButton_Clicked(object sender, EventArgs e)
        {
            // Any access level other than full internet shows an error and keeps this popup open.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await PopupNavigation.Instance.PushAsync(new ErrorPopUp(Localization.Error_NetworkNotAvailable));
                return;
            }

            // The website gets a new record built from the trimmed entries, so opening never
            // modifies Data.
            await Navigation.PushAsync(new WebsiteWrapper(new StorageData() { PlantName = StorageNameEntry.Text.Trim(), UserName = UserEntry.Text.Trim(), Password = PasswordEntry.Text.Trim(), Vpn = Data.Vpn }, false, ""));
            await PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// Closes the popup before ScanButtonClicked is raised, so the camera comes up on its own.
        /// </summary>
        private async void ScanButton_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
            ScanButtonClicked?.Invoke(this, EventArgs.Empty);
        }

        private async void SaveButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Data is overwritten before SaveStorage runs, so the caller's object keeps the
                // new values even if saving throws.
                Data.PlantName = StorageNameEntry.Text.Trim();
                Data.UserName = UserEntry.Text.Trim();
                Data.Password = PasswordEntry.Text.Trim();

                new FileHelper().SaveStorage(Data);
                StorageSaved?.Invoke(this, new StorageEventArgs() { StorageData = Data });
                await PopupNavigation.Instance.PopAsync();
                OkButtonClicked?.Invoke(this, new StorageEventArgs() { StorageData = Data });
            }
            catch (BusinessRuleException bre)
            {
                // A BusinessRuleException shows its own message, and any other exception shows a
                // generic text. In both cases the popup is closed before the error popup is shown.
                await PopupNavigation.Instance.PopAsync();
                await PopupNavigation.Instance.PushAsync(new ErrorPopUp(bre.Message));
            }
            catch (Exception)
            {
                await PopupNavigation.Instance.PopAsync();
                await PopupNavigation.Instance.PushAsync(new ErrorPopUp(Localization.Error_Unknown));
            }
        }
    }
}
