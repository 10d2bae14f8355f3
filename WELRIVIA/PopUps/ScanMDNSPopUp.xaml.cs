/*
 * Scans the local network over mDNS for hosts offering the "_welrivia._tcp.local." service, lists
 * them, and opens HandleMDNSStoragePopUp for a tapped entry. The page is its own binding context.
 * IsScanning and the computed availability flags drive the UI. Because those flags are derived,
 * ScanLocalNetwork raises their change notifications by hand before and after each scan. A scan
 * starts when the page is built and again on Rescan.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using WELRIVIA.DependencyServices;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using Zeroconf;

namespace WELRIVIA.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanMDNSPopUp : PopupPage
    {
        /// <summary>
        /// The setter also notifies ScanButtonEnabled, because that value is derived from this one.
        /// </summary>
        private bool _isScanning;
        public bool IsScanning
        {
            get => _isScanning;
            set
            {
                _isScanning = value;
                OnPropertyChanged(nameof(IsScanning));
                OnPropertyChanged(nameof(ScanButtonEnabled));
            }
        }
        public bool ScanButtonEnabled => !IsScanning;
        public ObservableCollection<LocalStorageData> AvailableStorages { get; set; }
        /// <summary>
        /// The setter does nothing; the value is computed from the collection, so callers must
        /// raise its change notification whenever the count changes.
        /// </summary>
        public bool DataIsAvailable
        {
            get => AvailableStorages.Count > 0;
            set { }
        }
        public bool DataIsNotAvailable
        {
            // Stays false while scanning, so the empty hint only appears once a scan has finished
            // with zero hosts.
            get => AvailableStorages.Count == 0 && !IsScanning;
            set { }
        }

        public ScanMDNSPopUp()
        {
            AvailableStorages = new ObservableCollection<LocalStorageData>();
            // The binding context is set before InitializeComponent, so XAML bindings resolve
            // against this page.
            this.BindingContext = this;
            InitializeComponent();
            // This is fire-and-forget (async void), so the constructor returns before the scan
            // completes.
            ScanLocalNetwork();
        }

        private async void CancelButton_Clicked(object sender, System.EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }

        private void RescanButton_Clicked(object sender, System.EventArgs e)
        {
            ScanLocalNetwork();
        }

        private async void ScanLocalNetwork()
        {
            IsScanning = true;
            // A fresh collection replaces the old one, and the notification that follows makes the
            // list rebind to it.
            AvailableStorages = new ObservableCollection<LocalStorageData>();
            OnPropertyChanged(nameof(AvailableStorages));
            OnPropertyChanged(nameof(DataIsAvailable));
            OnPropertyChanged(nameof(DataIsNotAvailable));
            // It starts as an empty list, so if resolving throws, the loop below adds nothing.
            IReadOnlyList<IZeroconfHost> results = new List<IZeroconfHost>();
            
            try
            {
                // on Android use different mDNS service
                if (Device.RuntimePlatform == Device.Android)
                {
                    results = await DependencyService.Get<IGetMDNS>().GetAvailableLocalControllers();
                }
                else
                {
                    // for ios use the Info.plist services
                    IReadOnlyList<string> serviceNames;

                    if (ZeroconfResolver.IsiOSWorkaroundEnabled)
                    {
                        var domains = await ZeroconfResolver.GetiOSDomains();
                        // The first iOS domain is used, or null when none is found.
                        serviceNames = ZeroconfResolver.GetiOSInfoPlistServices(domains.Count > 0 ? domains[0] : null);
                    }
                    else
                    {
                        serviceNames = new[] { "_welrivia._tcp.local." };
                    }

                    results = await ZeroconfResolver.ResolveAsync(serviceNames);
                }
            }
            catch (System.Exception)
            {
                // A scan that fails finds nothing, so the hint shows and Scan can try again.
            }

            
            
            foreach (var result in results)
            {
                // For each property, the service keyed by the service name is looked up, then its
                // first property set, then the key. Any missing step yields null rather than
                // throwing.
                AvailableStorages.Add(new LocalStorageData
                {
                    Name = result.DisplayName,
                    IP = result.IPAddress,
                    VPN = result.Services.FirstOrDefault(x => x.Key.Equals("_welrivia._tcp.local.")).Value?.Properties.FirstOrDefault()?.FirstOrDefault(p => p.Key == "vpn").Value,
                    Serial = result.Services.FirstOrDefault(x => x.Key.Equals("_welrivia._tcp.local.")).Value?.Properties.FirstOrDefault()?.FirstOrDefault(p => p.Key == "serial").Value,
                    ArtNo = result.Services.FirstOrDefault(x => x.Key.Equals("_welrivia._tcp.local.")).Value?.Properties.FirstOrDefault()?.FirstOrDefault(p => p.Key == "artno").Value
                });
            }
            
            // Notifications are raised again because items were added after the flags were last
            // evaluated.
            IsScanning = false;
            OnPropertyChanged(nameof(AvailableStorages));
            OnPropertyChanged(nameof(DataIsAvailable));
            OnPropertyChanged(nameof(DataIsNotAvailable));
        }

        private async void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // This popup is closed first, then the handler popup is pushed with the list's
            // selected item.
            await PopupNavigation.Instance.PopAsync();
            await PopupNavigation.Instance.PushAsync(new HandleMDNSStoragePopUp((LocalStorageData)MDNSStorages.SelectedItem));
        }
    }
}
