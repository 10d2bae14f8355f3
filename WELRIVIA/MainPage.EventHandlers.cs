/*
 * Handles the main page's UI events, all working on shared page state: the StorageData list,
 * StoragePicker, InstallerData, InstallerModeActive, apiHelper and fileHelper. Opening a storage
 * shows a device popup; from it a QR scan either registers the device through apiHelper or queues
 * its serial with fileHelper when the API cannot be reached. Storage create, edit and update
 * events change StorageData, raise its change notice and then move the picker selection. Expanding
 * the expander leads through an input popup and a password popup to an installer check, which can
 * turn on installer mode. Tapping the top image runs a timed animation flag.
 */
using WELRIVIA.Events;
using WELRIVIA.PopUps;
using WELRIVIA.Resources;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing;
using ZXing.Mobile;
using Xamarin.CommunityToolkit.UI.Views;
using WELRIVIA.Utilities;

namespace WELRIVIA
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Only with Internet access does this handler wire scan and OK handlers onto the popup;
        /// without it a fresh DevicePopUp is shown with nothing attached here.
        /// </summary>
        private async void OpenStorage_Clicked(object sender, EventArgs e)
        {
            try
            {
                // A storage must be selected first. It is looked up by Id, which no two entries
                // share.
                if (StoragePicker.SelectedItem == null)
                {
                    await PopupNavigation.Instance.PushAsync(new ErrorPopUp(Localization.Hint_SelectFirst));
                    return;
                }
                var storageData = StorageData.SingleOrDefault(x => x.Id == (StoragePicker.SelectedItem as StorageData).Id);
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    // This one popup instance is shown again later: after the registration result
                    // is confirmed and after its own OK, while Internet is available.
                    var devicePopUp = new DevicePopUp(storageData, InstallerModeActive);
                    devicePopUp.ScanButtonClicked += async (s, e) =>
                    {
                        // The scanner is initialized with the current application before every
                        // scan, then a new scanner instance is created.
                        MobileBarcodeScanner.Initialize(Application.Current);
                        var scanner = new MobileBarcodeScanner();
                        ZXing.Result result = await scanner.Scan();

                        // A null scan result ends the handler without any message.
                        if (result != null)
                        {
                            // A device's code holds its serial after the first '%'; a code without
                            // one is not a device's.
                            var codeParts = result.Text.Split('%');
                            // For example "X%123%Y" splits into ["X","123","Y"] and "123" is used,
                            // while "ABC" gives a single part and the invalid-code error.
                            if (codeParts.Length < 2)
                            {
                                await PopupNavigation.Instance.PushAsync(new ErrorPopUp(Localization.Error_InvalidQRCode));
                                return;
                            }

                            // Network access was tested only for the device. This asks apiHelper,
                            // and a false answer stores the serial in the file queue instead of
                            // calling RegisterDevice.
                            var canConnect = await apiHelper.CheckConnectivity();

                            if (!canConnect)
                            {
                                fileHelper.AddDeviceToQueue(codeParts[1]);
                                await PopupNavigation.Instance.PushAsync(new InformationPopUp(Localization.Hint_DeviceQueued));
                            }
                            else
                            {
                                // Registration sends the scanned device's serial with the installer
                                // data, as the queue does.
                                var deviceConfirmationData = await apiHelper.RegisterDevice(InstallerData, codeParts[1]);
                                // A failed registration is shown as bad credentials. On OK a
                                // password popup opens for the installer's email, and a saved
                                // password is written into InstallerData and persisted through
                                // SetInstallerMode. The device is not registered again here.
                                if (!deviceConfirmationData.Success)
                                {
                                    var errorPopUp = new ErrorPopUp(Localization.Error_InvalidCredentials);
                                    errorPopUp.OkButtonClicked += async (s, e) =>
                                    {
                                        var popUp = new PasswordPopUp(InstallerData.Email, Localization.Hint_TryAgainAfterwards);
                                        popUp.PasswordSaved += (s, e) =>
                                        {
                                            InstallerData.PortalPassword = e.Password;
                                            fileHelper.SetInstallerMode(InstallerData);
                                        };
                                        await Navigation.PushPopupAsync(popUp);
                                    };
                                    await PopupNavigation.Instance.PushAsync(errorPopUp);
                                }
                                else
                                {
                                    // The certificate flag is checked before the Register flag.
                                    // Register false is reported as already registered, and both
                                    // informational outcomes reopen the device popup once
                                    // confirmed.
                                    if (!deviceConfirmationData.CertValid)
                                        await PopupNavigation.Instance.PushAsync(new ErrorPopUp(Localization.Error_CertificateNotValid));
                                    else if (!deviceConfirmationData.Register)
                                    {
                                        var informationPopUp = new InformationPopUp(Localization.Error_DeviceAlreadyRegistered);
                                        informationPopUp.Confirmed += async (s, e) =>
                                        {
                                            await Navigation.PushPopupAsync(devicePopUp);
                                        };
                                        await PopupNavigation.Instance.PushAsync(informationPopUp);
                                    }
                                    else
                                    {
                                        var informationPopUp = new InformationPopUp(Localization.Hint_DeviceRegistered);
                                        informationPopUp.Confirmed += async (s, e) =>
                                        {
                                            await Navigation.PushPopupAsync(devicePopUp);
                                        };
                                        await PopupNavigation.Instance.PushAsync(informationPopUp);
                                    }
                                }
                            }
                        }
                    };
                    // The local function below is in scope for the whole block, so it can be
                    // subscribed before its declaration.
                    devicePopUp.OkButtonClicked += DevicePopUp_OkButtonClicked;
                    await Navigation.PushPopupAsync(devicePopUp);

                    async void DevicePopUp_OkButtonClicked(object sender, StorageEventArgs e)
                    {
                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                            await Navigation.PushPopupAsync(devicePopUp);
                    }
                }
                else
                    await Navigation.PushPopupAsync(new DevicePopUp(storageData, InstallerModeActive));
            }
            catch (Exception)
            {
                // A bare throw rethrows the same exception and keeps its stack trace.
                throw;
            }
        }

        /// <summary>
        /// Appends the new storage and selects it as the last entry. The change notice is raised
        /// before the index is set.
        /// </summary>
        private void CreateStorage_StorageCreated(object o, StorageEventArgs a)
        {
            StorageData.Add(a.StorageData);
            OnPropertyChanged("StorageData");

            StoragePicker.SelectedIndex = StorageData.Count - 1;
        }

        private void EditStorage_StorageEdited(object o, StorageEventArgs a)
        {
            // An edit is a remove and re-add by Id, so the edited storage moves to the end and is
            // selected. For example [A,B,C] with A edited becomes [B,C,A'] and index 2.
            var storageData = StorageData.SingleOrDefault(x => x.Id == a.StorageData.Id);
            StorageData.Remove(storageData);
            StorageData.Add(a.StorageData);
            OnPropertyChanged("StorageData");

            StoragePicker.SelectedIndex = StorageData.Count - 1;
        }

        private async void Expander_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // Only a change to IsExpanded that leaves it true does anything; collapsing has no
                // effect.
                if (e.PropertyName == "IsExpanded")
                {
                    if (Expander.IsExpanded)
                    {
                        // This object collects the installation code and the password across two
                        // popups before CheckInstaller receives it.
                        InstallerData tmpInstallerData = new InstallerData();
                        var result = await apiHelper.CheckConnectivity();

                        if (!result)
                        {
                            var popUp = new ErrorPopUp(Localization.Error_NoConnectivity);
                            await PopupNavigation.Instance.PushAsync(popUp);
                        }
                        // The two ifs on the same result act as an if/else: the error popup or the
                        // input flow, never both.
                        if (result)
                        {
                            InputPopUp popUp = new InputPopUp();
                            // The API is checked again only once the input popup reports its WiFi
                            // settings done.
                            popUp.WiFiSettingsDone += async (s, e) => await TestAPIConnectivity();
                            await Navigation.PushPopupAsync(popUp);

                            async Task TestAPIConnectivity()
                            {
                                result = await apiHelper.CheckConnectivity();

                                // If the API is still unreachable, the user may continue anyway.
                                // Yes closes the input popup and opens a password popup with no
                                // PasswordSaved handler attached here, so installer mode is not
                                // set on this path.
                                if (!result)
                                {
                                    popUp.SetLoadingSpinner(false);
                                    var informationPopUp = new InformationPopUp("Es ist nicht möglich auf die API zuzugreifen. Möchten Sie fortfahren?", Localization.Yes, Localization.No);
                                    informationPopUp.Confirmed += async (s, e) =>
                                    {
                                        await popUp.PopupPage.PopAsync();
                                        await Navigation.PushPopupAsync(new PasswordPopUp(popUp.InstallationCode));
                                    };
                                    await PopupNavigation.Instance.PushAsync(informationPopUp);
                                }
                                else
                                {
                                    tmpInstallerData.Email = popUp.InstallationCode;

                                    // Waits 3 s on a pool thread and turns off the page's spinner.
                                    // Only then are the popup's spinner hidden and the input popup
                                    // closed.
                                    await Task.Run(() =>
                                    {
                                        System.Threading.Thread.Sleep(3000);
                                        SetLoadingSpinner(false);
                                    });
                                    popUp.SetLoadingSpinner(false);
                                    await popUp.PopupPage.PopAsync();
                                    PasswordPopUp passwordPopUp = new PasswordPopUp(popUp.InstallationCode);
                                    passwordPopUp.PasswordSaved += async (s, e) =>
                                    {
                                        tmpInstallerData.PortalPassword = e.Password;

                                        var installerData = await apiHelper.CheckInstaller(tmpInstallerData);

                                        // A null answer from CheckInstaller ends the flow with no
                                        // message.
                                        if (installerData != null)
                                        {
                                            // Validity is checked before expiry, which is compared
                                            // with local time: CertValidUntil of yesterday gives
                                            // the expired error. Only when both pass is the
                                            // installer data saved, stored on the page,
                                            // InstallerModeActive set and announced, and CheckWiFi
                                            // called.
                                            if (!installerData.CertValid)
                                                await PopupNavigation.Instance.PushAsync(new ErrorPopUp(Localization.Error_CertificateNotValid));
                                            else if (installerData.CertValidUntil < DateTime.Now)
                                                await PopupNavigation.Instance.PushAsync(new ErrorPopUp(Localization.Error_CertificateExpired));
                                            else
                                            {
                                                fileHelper.SetInstallerMode(installerData);
                                                InstallerData = installerData;
                                                InstallerModeActive = true;
                                                OnPropertyChanged("InstallerModeActive");
                                                this.CheckWiFi();
                                            }
                                        }
                                    };
                                    await Navigation.PushPopupAsync(passwordPopUp);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void TopImage_Clicked(object sender, EventArgs e)
        {
            EasterEggActive = true;
            OnPropertyChanged("EasterEggActive");
            // The relative rotation of 20000 degrees over 10000 ms is not awaited. The flag clears
            // about 7 s after the tap (2 s delay plus 5 s sleep), so before the rotation ends.
            EasterEggSpinner.RelRotateTo(20000, 10000, Easing.CubicInOut);
            // The callback runs once, 2 s after the tap; it sleeps 5 s, clears the flag and
            // disposes the timer.
            System.Threading.Timer timer = null;
            timer = new System.Threading.Timer((e) => EasterEggTimer());
            // A timer made with only a callback does not start; Change sets the 2000 ms due time
            // and an infinite period.
            timer.Change(2000, System.Threading.Timeout.Infinite);
            void EasterEggTimer()
            {
                System.Threading.Thread.Sleep(5000);
                EasterEggActive = false;
                OnPropertyChanged("EasterEggActive");
                timer.Dispose();
            }
        }

        private void UpdateStorage_StorageUpdated(object o, StorageEventArgs a)
        {
            // Removes the entry whose Id matches the event's storage. The last remaining entry is
            // then selected, or -1 when the list is empty, e.g. removing A from [A] clears the
            // selection.
            var storageData = StorageData.SingleOrDefault(x => x.Id == a.StorageData.Id);
            StorageData.Remove(storageData);
            OnPropertyChanged("StorageData");
            StoragePicker.SelectedIndex = StorageData.Count == 0 ? -1 : StorageData.Count - 1;
        }
    }
}
