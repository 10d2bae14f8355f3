/*
 * Builds the app's start page in code and reacts to its buttons. The page shows a storage picker
 * with edit and login buttons, an installer-mode hint, a hotspot button, an expander holding
 * QR-code and multicast scan buttons, and two overlays. The constructor builds the view tree
 * first, then loads stored storages and installer state through FileHelper, and binds the page to
 * itself last. Its plain properties raise no change events on their own, so CheckWiFi,
 * UpdateInstallerAfterDeactivation and SetLoadingSpinner raise OnPropertyChanged themselves.
 * Scanned or selected storages are handed to a DevicePopUp, whose events report the outcome back
 * to this page.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.ObjectModel;
using WELRIVIA.DependencyServices;
using WELRIVIA.Extensions;
using WELRIVIA.Helper;
using WELRIVIA.PopUps;
using WELRIVIA.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing.Mobile;
using PancakeView = Xamarin.Forms.PancakeView;

namespace WELRIVIA
{
    public partial class MainPage : ContentPage
    {
        Grid RootGrid;
        Image TopImage;
        Picker StoragePicker;
        ImageButton EditStorageButton;
        Button OpenStorageButton;
        Image ExpanderImage;
        Xamarin.CommunityToolkit.UI.Views.Expander Expander;
        Frame LoadingSpinner;
        Frame EasterEggSpinner;

        readonly FileHelper fileHelper;
        readonly ApiHelper apiHelper;

        public ObservableCollection<StorageData> StorageData { get; set; }
        public InstallerData InstallerData { get; set; }
        public bool InstallerModeActive { get; set; }
        public bool ConfigViaHotspotVisible { get; set; }
        public string AppVersion { get; } = AppInfo.VersionString;
        public bool ShowMulticastButton { get; } = true;
        public bool LoadingSpinnerActive { get; set; }
        public bool EasterEggActive { get; set; }

        public MainPage()
        {
            InitializeComponent();

            fileHelper = new FileHelper();
            apiHelper = new ApiHelper();

            // These values are filled before BindingContext is set, so the first binding pass
            // reads them even though assigning them raises no notification.
            StorageData = fileHelper.LoadData();
            InstallerModeActive = fileHelper.InstallerModeActive();
            InstallerData = fileHelper.GetInstallerData();

            // Expander only exists after InitializeComponent has run, so this subscription must
            // come after it.
            Expander.PropertyChanged += Expander_PropertyChanged;
            BindingContext = this;
        }

        private void InitializeComponent()
        {
            ImageSource ImageResource(string source) =>
                (ImageSource)((Xamarin.Forms.Xaml.IMarkupExtension)new ImageResourceExtension { Source = source }).ProvideValue(null);
            string Translate(string text) =>
                (string)((Xamarin.Forms.Xaml.IMarkupExtension)new TranslateExtension { Text = text }).ProvideValue(null);

            this.SetValue(NavigationPage.HasNavigationBarProperty, false);
            RootGrid = new Grid
            {
                Background = new LinearGradientBrush
                {
                    StartPoint = new Point(0, 0),
                    EndPoint = new Point(0, 1),
                    GradientStops =
                    {
                        new GradientStop { Offset = 0.1f, Color = (Color)Application.Current.Resources["YellowLight"] },
                        new GradientStop { Offset = 1.0f, Color = (Color)Application.Current.Resources["YellowDark"] },
                    },
                },
            };
            var mainStackLayout = new StackLayout();
            TopImage = new Image
            {
                Margin = new Thickness(20, 50, 20, 0),
                Source = ImageResource("WELRIVIA.Assets.MITAVIA_Logo.png")
            };
            var logoTapGestureRecognizer = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
            };
            logoTapGestureRecognizer.Tapped += TopImage_Clicked;
            TopImage.GestureRecognizers.Add(logoTapGestureRecognizer);
            mainStackLayout.Children.Add(TopImage);
            #region Installer Mode
            var installerInformationButton = new ImageButton
            {
                Source = ImageResource("WELRIVIA.Assets.information_yellow.png"),
                WidthRequest = 40,
                Padding = new Thickness(10),
                CornerRadius = 10,
                BackgroundColor = (Color)Application.Current.Resources["GrayLight"],
                VerticalOptions = LayoutOptions.Center,
            };
            installerInformationButton.Clicked += InstallerInformation_Clicked;
            var installerModeInformationStackLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Children =
                    {
                        new Label
                        {
                            Text = Translate("Hint_InstallerModeActive"),
                            FontSize = 20,
                            TextColor = (Color)Application.Current.Resources["SecondaryTextColor"],
                            VerticalOptions = LayoutOptions.Center,
                        },
                        installerInformationButton,
                    }
            };
            installerModeInformationStackLayout.SetBinding(VisualElement.IsVisibleProperty, "InstallerModeActive");
            mainStackLayout.Children.Add(installerModeInformationStackLayout);
            #endregion
            #region Storage Picker
            // Storage Data
            var storageData = new Grid
            {
                Margin = new Thickness(20, 5, 20, 0),
                Visual = VisualMarker.Material,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(20) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                },
            };
            StoragePicker = new Picker
            {
                Title = Translate("SelectStorage"),
                TitleColor = (Color)Application.Current.Resources["PrimaryTextColor"],
                TextColor = (Color)Application.Current.Resources["PrimaryTextColor"],
                BackgroundColor = (Color)Application.Current.Resources["GrayLight"],
            };
            StoragePicker.SetBinding(Picker.ItemsSourceProperty, "StorageData", BindingMode.TwoWay);
            StoragePicker.ItemDisplayBinding = new Binding("PlantName");
            var storagePickerBorder = new Frame
            {
                CornerRadius = 10,
                Padding = 0,
                Content = StoragePicker,
            };
            Grid.SetColumn(storagePickerBorder, 0);
            Grid.SetRow(storagePickerBorder, 1);
            storageData.Children.Add(storagePickerBorder);
            EditStorageButton = new ImageButton
            {
                Source = ImageResource("WELRIVIA.Assets.edit_yellow.png"),
            };
            Grid.SetColumn(EditStorageButton, 1);
            Grid.SetRow(EditStorageButton, 1);
            EditStorageButton.Clicked += EditStorage_Clicked;
            EditStorageButton.WidthRequest = 50;
            EditStorageButton.Padding = 10;
            EditStorageButton.CornerRadius = 10;
            EditStorageButton.BackgroundColor = (Color)Application.Current.Resources["GrayLight"];
            storageData.Children.Add(EditStorageButton);
            OpenStorageButton = new Button
            {
                Text = Translate("Login"),
                CornerRadius = 75,
                Visual = VisualMarker.Default,
            };
            Grid.SetRow(OpenStorageButton, 2);
            Grid.SetColumn(OpenStorageButton, 0);
            Grid.SetColumnSpan(OpenStorageButton, 2);
            OpenStorageButton.Clicked += OpenStorage_Clicked;
            OpenStorageButton.FontSize = Device.GetNamedSize(NamedSize.Title, OpenStorageButton);
            OpenStorageButton.TextColor = (Color)Application.Current.Resources["YellowLight"];
            OpenStorageButton.Margin = new Thickness(0, 10, 0, 0);
            OpenStorageButton.HeightRequest = 150;
            OpenStorageButton.Background = new LinearGradientBrush
                                                        {
                                                            StartPoint = new Point(0, 0),
                                                            EndPoint = new Point(0, 1),
                                                            GradientStops =
                                                            {
                                                                new GradientStop {Offset = 0.1f, Color = (Color)Application.Current.Resources["GrayLight"] },
                                                                new GradientStop {Offset = 1.0f, Color = (Color)Application.Current.Resources["GrayDark"] },
                                                            },
                                                        };
            storageData.Children.Add(OpenStorageButton);
            #endregion
            #region ConfigViaHotspot-Button
            var configViaHotspotButton = new Button
            {
                Text = Translate("ConfigViaHotspot"),
                Visual = VisualMarker.Default,
                TextColor = (Color)Application.Current.Resources["YellowLight"],
                Margin = new Thickness(0, 10, 0, 0),
                CornerRadius = 25,
                HeightRequest = 50,
                Background = new LinearGradientBrush
                                                        {
                                                            StartPoint = new Point(0, 0),
                                                            EndPoint = new Point(0, 1),
                                                            GradientStops =
                                                            {
                                                                new GradientStop {Offset = 0.1f, Color = (Color)Application.Current.Resources["GrayLight"] },
                                                                new GradientStop {Offset = 1.0f, Color = (Color)Application.Current.Resources["GrayDark"] },
                                                            },
                                                        },
            };
            Grid.SetRow(configViaHotspotButton, 3);
            Grid.SetColumn(configViaHotspotButton, 0);
            Grid.SetColumnSpan(configViaHotspotButton, 2);
            configViaHotspotButton.Clicked += ConfigViaHotspot_Clicked;
            configViaHotspotButton.SetBinding(VisualElement.IsVisibleProperty, "ConfigViaHotspotVisible");
            storageData.Children.Add(configViaHotspotButton);
            #endregion
            mainStackLayout.Children.Add(storageData);
            RootGrid.Children.Add(mainStackLayout);
            //Version
            var versionLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                TextColor = (Color)Application.Current.Resources["GrayDark"],
            };
            versionLabel.SetBinding(Label.TextProperty, "AppVersion");
            RootGrid.Children.Add(versionLabel);
            #region Storage Configurator
            ExpanderImage = new Image
            {
                Source = ImageResource("WELRIVIA.Assets.add_yellow.png"),
                WidthRequest = 40,
                HeightRequest = 40
            };
            var scanCodeButton = new ImageButton
            {
                Source = ImageResource("WELRIVIA.Assets.camera_yellow.png"),
                BackgroundColor = Color.Transparent,
                WidthRequest = 40,
                HeightRequest = 40,
                Rotation = 180
            };
            scanCodeButton.Clicked += ScanCode_Clicked;
            var scanMDNSButton = new ImageButton
            {
                Source = ImageResource("WELRIVIA.Assets.network_yellow.png"),
                BackgroundColor = Color.Transparent,
                WidthRequest = 40,
                HeightRequest = 40,
                Rotation = 180
            };
            scanMDNSButton.SetBinding(VisualElement.IsVisibleProperty, "ShowMulticastButton");
            scanMDNSButton.Clicked += ScanMDNS_Clicked;
            Expander = new Xamarin.CommunityToolkit.UI.Views.Expander
            {
                Rotation = 180,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
                Header = ExpanderImage,
                Content = new StackLayout
                {
                    Spacing = 20,
                    Margin = new Thickness(0, 20, 0, 0),
                    Children =
                    {
                        scanCodeButton,
                        scanMDNSButton
                    }
                }
            };
            Expander.Tapped += Expander_Clicked;
            var storageConfigurator = new PancakeView.PancakeView
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(30),
                Padding = new Thickness(15),
                CornerRadius = (CornerRadius)new CornerRadiusTypeConverter().ConvertFromInvariantString("35"),
                Shadow = new PancakeView.DropShadow
                {
                    Color = (Color)Application.Current.Resources["GrayDark"],
                    Offset = (Point)new PointTypeConverter().ConvertFromInvariantString("10,10"),
                    Opacity = 0.50f
                },
                BackgroundGradientStops = new PancakeView.GradientStopCollection
                {
                    new PancakeView.GradientStop
                    {
                        Color = (Color)Application.Current.Resources["GrayLight"],
                        Offset = 0.0f
                    },
                    new PancakeView.GradientStop
                    {
                        Color = (Color)Application.Current.Resources["GrayDark"],
                        Offset = 1.0f
                    },
                },
                Content = Expander
            };
            RootGrid.Children.Add(storageConfigurator);
            #endregion
            var loadingIndicator = new ActivityIndicator
            {
                Color = (Color)Application.Current.Resources["YellowLight"],
            };
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "LoadingSpinnerActive");
            LoadingSpinner = new Frame
            {
                BackgroundColor = (Color)Application.Current.Resources["GrayLight"],
                Opacity = 0.7,
                Content = loadingIndicator,
            };
            Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(LoadingSpinner, new Rectangle(0, 0, 1, 1));
            Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(LoadingSpinner, AbsoluteLayoutFlags.All);
            LoadingSpinner.SetBinding(VisualElement.IsVisibleProperty, "LoadingSpinnerActive");
            RootGrid.Children.Add(LoadingSpinner);
            var easterEgg = new EasterEgg
            {
                Source = ImageResource("WELRIVIA.Assets.sun.png"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };
            easterEgg.SetValue(EasterEgg.RotationLengthProperty, 2500);
            easterEgg.SetBinding(VisualElement.IsVisibleProperty, "EasterEggActive");
            easterEgg.SetBinding(EasterEgg.IsRunningProperty, "EasterEggActive");
            EasterEggSpinner = new Frame
            {
                BackgroundColor = (Color)Application.Current.Resources["GrayLight"],
                Opacity = 0.9,
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Children =
                    {
                        easterEgg,
                        new Label
                        {
                            Text = "🎶 Leeeet the sun shine 🎶",
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
                        }
                    }
                },
            };
            Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(EasterEggSpinner, new Rectangle(0, 0, 1, 1));
            Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(EasterEggSpinner, AbsoluteLayoutFlags.All);
            EasterEggSpinner.SetBinding(VisualElement.IsVisibleProperty, "EasterEggActive");
            RootGrid.Children.Add(EasterEggSpinner);
            this.Content = RootGrid;
        }

        private async void Expander_Clicked(object sender, EventArgs e)
        {
            // Turns the header icon to 45 degrees while the expander is open and back to 0 when it
            // closes.
            await ExpanderImage.RotateTo(Expander.IsExpanded ? 45 : 0);
        }

        private async void EditStorage_Clicked(object sender, EventArgs e)
        {
            // The type pattern also rejects an empty selection, because null never matches.
            if (!(StoragePicker.SelectedItem is StorageData storageData))
            {
                await PopupNavigation.Instance.PushAsync(new ErrorPopUp(Localization.Hint_SelectFirst));
                return;
            }

            var devicePopUp = new DevicePopUp(storageData, InstallerModeActive);
            // Editing wires both the saved and the deleted events, while a newly scanned storage
            // only wires the saved event.
            devicePopUp.StorageSaved += EditStorage_StorageEdited;
            devicePopUp.StorageDeleted += UpdateStorage_StorageUpdated;
            await Navigation.PushPopupAsync(devicePopUp);
        }

        private async void ScanCode_Clicked(object sender, EventArgs e)
        {
            // The scanner is initialised with the running application before an instance is
            // created.
            MobileBarcodeScanner.Initialize(Application.Current);
            var scanner = new MobileBarcodeScanner();
            ZXing.Result result = await scanner.Scan();

            // A null scan result ends the handler with no popup.
            if (result != null)
            {
                SetLoadingSpinner(true);
                var storageData = await apiHelper.GetVPN(result.Text);
                SetLoadingSpinner(false);

                // A null reply from GetVPN is reported as an invalid QR code.
                if (storageData == null)
                {
                    await PopupNavigation.Instance.PushAsync(new ErrorPopUp(Localization.Error_InvalidQRCode));
                    return;
                }

                var devicePopUp = new DevicePopUp(storageData, InstallerModeActive);
                devicePopUp.StorageSaved += CreateStorage_StorageCreated;
                await Navigation.PushPopupAsync(devicePopUp);
            }
        }

        private async void ScanMDNS_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new ScanMDNSPopUp());
        }

        private async void ConfigViaHotspot_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new WebsiteWrapper(null, true));
        }

        private async void InstallerInformation_Clicked(object sender, EventArgs e)
        {
            // Shows name, email, partner and certificate expiry on separate lines, with the date
            // in the current culture's short format.
            await PopupNavigation.Instance.PushAsync(new InformationPopUp(
                $"{InstallerData.FirstName} {InstallerData.LastName}\n{InstallerData.Email}\n{InstallerData.Partner}\n{InstallerData.CertValidUntil.ToShortDateString()}"));
        }

        /// <summary>
        /// Shows the hotspot configuration only in installer mode while the phone is on a Wi-Fi.
        /// </summary>
        public void CheckWiFi()
        {
            var ssid = DependencyService.Get<IGetWifi>().GetSSID();
            // For example, if installer mode is on but GetSSID returns null or an empty string,
            // the button stays hidden.
            ConfigViaHotspotVisible = InstallerModeActive && !string.IsNullOrEmpty(ssid);
            OnPropertyChanged(nameof(ConfigViaHotspotVisible));
        }

        public void UpdateInstallerAfterDeactivation()
        {
            // InstallerModeActive is not changed here; the notification only makes its bindings
            // read the current value again.
            OnPropertyChanged(nameof(InstallerModeActive));
            ConfigViaHotspotVisible = false;
            OnPropertyChanged(nameof(ConfigViaHotspotVisible));
        }

        /// <summary>
        /// May be called from a worker thread; the change is made on the main thread.
        /// </summary>
        private void SetLoadingSpinner(bool active)
        {
            // The update is queued rather than run at once, so a call with true followed by one
            // with false is applied in that order.
            Device.BeginInvokeOnMainThread(() =>
            {
                LoadingSpinnerActive = active;
                OnPropertyChanged(nameof(LoadingSpinnerActive));
            });
        }
    }
}
