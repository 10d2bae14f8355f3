/*
 * Shows a device's web interface in a WebView, picking a login URL for one of three routes: a
 * hotspot address, a directly connected IP when no stored data is given, or the remote-access base
 * URL with the stored plant's path and credentials. When a navigation ends, the loading flag is
 * cleared, and a timeout or failure closes the page and shows an error popup. Mailto links go to
 * the system launcher instead.
 */
using WELRIVIA.DependencyServices;
using WELRIVIA.PopUps;
using WELRIVIA.Resources;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WELRIVIA {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebsiteWrapper : ContentPage {
        public bool PageIsLoading { get; set; } = true;
        private readonly string remoteAccessBaseUrl = Environment.GetEnvironmentVariable("WELRIVIA_REMOTE_ACCESS_URL") ?? "https://portal.remote-access.example/RemoteAccess3XPN";
        private readonly string hotspotDeviceAddress = Environment.GetEnvironmentVariable("WELRIVIA_HOTSPOT_ADDRESS") ?? "192.168.2.234";

        public WebsiteWrapper(StorageData data, bool configViaHotspot = false, string directlyConnectedIp = "") {

            DependencyService.Get<IClearCookies>().ClearAllCookies();

            InitializeComponent();
            // Binding to the page itself lets the XAML read PageIsLoading, which is refreshed by
            // the OnPropertyChanged call below.
            BindingContext = this;

            Title = data?.PlantName ?? "MAX.STORAGE";

            ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = (Color)Application.Current.Resources["YellowLight"];
            NavigationPage.SetIconColor(this, (Color)Application.Current.Resources["BackButtonColor"]);


            string url = "";


            if (configViaHotspot) {
                url = $"http://{hotspotDeviceAddress}/shared/logincheck.php?r=true&u=installer&p=DEVICE_PASSWORD";
            }

            // This assignment overwrites the hotspot URL, so a direct IP with null data wins even
            // when configViaHotspot is true.
            if (!string.IsNullOrWhiteSpace(directlyConnectedIp) && data == null) {
                url = $"http://{directlyConnectedIp}/shared/logincheck.php?r=true&u=user&p=DEVICE_PASSWORD";
            }


            // Used only when neither other route is requested; with null data, no hotspot and a
            // blank IP, the URL stays empty.
            if (data != null && !configViaHotspot && string.IsNullOrWhiteSpace(directlyConnectedIp)) {
                url = $"{remoteAccessBaseUrl}/{data.Vpn}/shared/logincheck.php?r=true&u={data.UserName}&p={data.Password}";
            }

            WebView.Source = url;

            // Runs after every navigation, so a failed link later on also closes the page.
            WebView.Navigated += (object s, WebNavigatedEventArgs e) => {
                PageIsLoading = false;
                OnPropertyChanged("PageIsLoading");

                switch (e.Result) {
                    case WebNavigationResult.Timeout:
                        Navigation.PopAsync();
                        PopupNavigation.Instance.PushAsync(new ErrorPopUp(Localization.Error_TimeOut));
                        break;
                    case WebNavigationResult.Failure:
                        Navigation.PopAsync();
                        PopupNavigation.Instance.PushAsync(new ErrorPopUp(Localization.Error_DeviceNotReachable));
                        break;
                    default: break;
                }
            };

            WebView.Navigating += (s, e) => {
                if (e.Url.StartsWith("mailto")) {
                    Xamarin.Essentials.Launcher.OpenAsync(new Uri(e.Url));
                    // Cancelling stops the WebView from trying to load the mailto address itself.
                    e.Cancel = true;
                }
            };
        }
    }
}
