/*
 * Boots the app by showing a legal-information page until its terms are accepted, and otherwise a
 * navigation stack rooted at the main page, whose navigation is shared through a static property.
 * On start and on resume, if installer mode is active, it checks the installer certificate's end
 * date. An expired certificate turns installer mode off. A valid one leads to a Wi-Fi check and an
 * offer to register devices queued on disk.
 */
using System;
using System.Collections.Generic;
using WELRIVIA.Helper;
using Xamarin.Essentials;
using WELRIVIA.PopUps;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using WELRIVIA.Resources;
using WELRIVIA.Events;
using Rg.Plugins.Popup.Extensions;

namespace WELRIVIA
{
    public partial class App : Xamarin.Forms.Application
    {
        MainPage _mainPage;
        public static Xamarin.Forms.INavigation GlobalNavigation { get; private set; }

        readonly FileHelper fileHelper;
        readonly ApiHelper apiHelper;
        readonly DateTime _dateOfLastLegalInformation = new DateTime(2021, 08, 31);

        public App()
        {
            InitializeComponent();

            fileHelper = new FileHelper();
            apiHelper = new ApiHelper();

            // While the legal page is showing, _mainPage and GlobalNavigation stay null, so
            // OnStart and OnResume skip their installer checks until the navigation stack exists.
            if (!fileHelper.LegalInformationAccepted(_dateOfLastLegalInformation))
            {
                LegalInformationPage legalInformationPage = new LegalInformationPage();
                // Confirming builds the same stack as the else branch and replaces the legal page
                // as root.
                legalInformationPage.Confirmed += (s,e) =>
                {
                    _mainPage = new MainPage();
                    var navigationPage = new Xamarin.Forms.NavigationPage(_mainPage);
                    GlobalNavigation = navigationPage.Navigation;
                    MainPage = navigationPage;
                };
                MainPage = legalInformationPage;
            }
            else
            {
                _mainPage = new MainPage();

                var navigationPage = new Xamarin.Forms.NavigationPage(_mainPage);
                GlobalNavigation = navigationPage.Navigation;
                MainPage = navigationPage;
            }

        }

        protected override async void OnStart()
        {
            // The null-conditional makes the test false while _mainPage is still null.
            if(_mainPage?.GetType() == typeof(MainPage) && _mainPage.InstallerModeActive)
            {
                DateTime today = DateTime.Now.Date;

                // The certificate counts as expired only from the day after its end date. With an
                // end on day 10, day 10 passes and day 11 fails.
                if (today > _mainPage?.InstallerData.CertValidUntil.Date)
                {
                    await PopupNavigation.Instance.PushAsync(new ErrorPopUp(Localization.Error_CertificateExpiredDisableInstallerMode));
                    // The setting is cleared on disk first, then in memory, and only then is the
                    // page refreshed, so the page reads the deactivated state.
                    fileHelper.UnsetInstallerMode();
                    _mainPage.InstallerModeActive = false;
                    _mainPage.InstallerData = null;
                    _mainPage.UpdateInstallerAfterDeactivation();
                }
                else
                {
                    // Expired certificates were handled above, so the gap is never negative here.
                    // With 29 days left the hint shows; with exactly 30 it does not.
                    if (_mainPage?.InstallerData.CertValidUntil.Date - today < new TimeSpan(30,0,0,0))
                    {
                        await PopupNavigation.Instance.PushAsync(new InformationPopUp(Localization.Hint_CertificateWillExpire.Replace("%DATE%", _mainPage.InstallerData.CertValidUntil.ToShortDateString())));
                    }
                    _mainPage.CheckWiFi();
                    WorkQueuedDevices();
                }
            }
        }

        protected override void OnSleep()
        {
        }

        protected override async void OnResume()
        {
            // This mirrors OnStart but without the near-expiry hint.
            if (_mainPage?.GetType() == typeof(MainPage) && _mainPage.InstallerModeActive)
            {
                DateTime today = DateTime.Now.Date;

                if (today > _mainPage?.InstallerData.CertValidUntil.Date)
                {
                    await PopupNavigation.Instance.PushAsync(new ErrorPopUp(Localization.Error_CertificateExpiredDisableInstallerMode));
                    fileHelper.UnsetInstallerMode();
                    _mainPage.InstallerModeActive = false;
                    _mainPage.InstallerData = null;
                    _mainPage.UpdateInstallerAfterDeactivation();
                }
                else
                {
                    _mainPage.CheckWiFi();
                    WorkQueuedDevices();
                }
            }
        }

        /// <summary>
        /// This is async void, so callers cannot await it and any exception is not returned to
        /// them.
        /// </summary>
        async void WorkQueuedDevices()
        {
            List<string> queuedDevices = fileHelper.GetQueuedDevicesForRegistration();
            // The conditions short-circuit, so the API check runs only when devices are queued and
            // the device reports internet access.
            if (queuedDevices.Count > 0 &&
                Connectivity.NetworkAccess == NetworkAccess.Internet &&
                await apiHelper.CheckConnectivity())
            {
                ConfirmPopUp confirmPopUp = new ConfirmPopUp(Localization.Hint_QueuedDevicesAvailable);
                confirmPopUp.Confirmed += async (s, e) =>
                {
                    // Installer data is read again when the user confirms, so it reflects what is
                    // stored at that moment.
                    InstallerData installerData = fileHelper.GetInstallerData();

                    // Devices register one at a time. The first failure stops the loop, so earlier
                    // devices are already out of the queue and later ones stay queued.
                    foreach (string device in queuedDevices)
                    {
                        RegisterDeviceData registerDeviceData = await apiHelper.RegisterDevice(installerData, device);

                        if (!registerDeviceData.Success)
                        {
                            ErrorPopUp errorPopUp = new ErrorPopUp(Localization.Error_InvalidCredentials);
                            errorPopUp.OkButtonClicked += async (sender, args) =>
                            {
                                PasswordPopUp passwordPopUp = new PasswordPopUp(installerData.Email, Localization.Hint_TryAgainAfterwards);
                                // The new password is only saved. The registration is not retried,
                                // which the hint text asks the user to do later.
                                passwordPopUp.PasswordSaved += (passwordSender, passwordArgs) =>
                                {
                                    installerData.PortalPassword = passwordArgs.Password;
                                    fileHelper.SetInstallerMode(installerData);
                                };
                                await GlobalNavigation.PushPopupAsync(passwordPopUp, true);
                            };
                            await PopupNavigation.Instance.PushAsync(errorPopUp, true);
                            return;
                        }

                        if (!registerDeviceData.CertValid)
                        {
                            ErrorPopUp errorPop = new ErrorPopUp(Localization.Error_CertificateNotValid);
                            await PopupNavigation.Instance.PushAsync(errorPop, true);
                            return;
                        }

                        // A device leaves the queue only after it registers and its certificate is
                        // reported valid, so a failure keeps it queued.
                        fileHelper.RemoveDeviceFromQueue(device);
                    }
                    // This line is reached only when every device succeeded, so the full list
                    // count equals the number registered.
                    InformationPopUp informationPopUp = new InformationPopUp(string.Format(Localization.Hint_DevicesRegistered, queuedDevices.Count));
                    await PopupNavigation.Instance.PushAsync(informationPopUp, true);
                };
                await PopupNavigation.Instance.PushAsync(confirmPopUp, true);
            }
        }
    }
}
