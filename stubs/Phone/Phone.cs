// The stand-in phone: launches the Android head's MainActivity as the Android host would, runs
// its main thread, shows the top popup or page of the Application that the activity loaded as
// text with a number on each control, and takes the commands a user would give. Standing in for
// Android's WebView, it loads a shown web page's address, reports how the load ended and lets
// the user tap the page's links.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StandIn
{
    public class Phone
    {
        public const string Commands = "tap N | type N TEXT | pick N INDEX | back | sleep | resume | show | quit";

        // One main thread per process: Xamarin.Forms keeps the first ticker it is given.
        static readonly BlockingCollection<(Action Action, bool IsWork)> _queue = new BlockingCollection<(Action, bool)>();
        readonly Thread _mainThread = Thread.CurrentThread;
        readonly List<(Element Element, int Row)> _controls = new List<(Element, int)>();
        static readonly HttpClient _web = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        // The page each web view shows: its address, and its text and links once loaded (null while it loads).
        readonly Dictionary<WebView, WebPage> _pages = new Dictionary<WebView, WebPage>();
        internal static int RunningHandlers;
        readonly Android.App.Instrumentation _system = new Android.App.Instrumentation();
        readonly Android.App.Activity _activity;

        public Application App => Application.Current;

        public Phone()
        {
            // The app's documents folder, which Android always has.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/Documents");
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            Device.PlatformServices = new PlatformServices(this);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            while (PopupNavigation.Instance.PopupStack.Count > 0)
                PopupNavigation.Instance.PopAsync();

            // Android starts the activity that the manifest names as the launcher: created, then started.
            _activity = (Android.App.Activity)Activator.CreateInstance(Assembly.Load("WELRIVIA.Android").GetTypes()
                .Single(type => type.GetCustomAttribute<Android.App.ActivityAttribute>()?.MainLauncher == true));
            // Android follows OnCreate and OnStart with OnResume before the activity is shown.
            // Here the launch ends after OnStart, and no resume step is called.
            _system.CallActivityOnCreate(_activity, null);
            _system.CallActivityOnStart(_activity);
            Settle();
        }

        internal bool OnMainThread => Thread.CurrentThread == _mainThread;

        internal static void Post(Action action, bool isWork) => _queue.Add((action, isWork));

        /// <summary>
        /// Runs the main thread until no handler is running, no work has come for a moment and
        /// no page that is shown still has to load.
        /// </summary>
        public void Settle(int timeoutMilliseconds = 30000)
        {
            long deadline = Environment.TickCount64 + timeoutMilliseconds, lastWork = Environment.TickCount64;
            while (Environment.TickCount64 < deadline)
            {
                if (_queue.TryTake(out var item, 10))
                {
                    item.Action();
                    if (item.IsWork)
                        lastWork = Environment.TickCount64;
                }
                else if (Volatile.Read(ref RunningHandlers) == 0 && Environment.TickCount64 - lastWork > 100)
                {
                    Screen();
                    // A handler posts its result before it stops counting as running.
                    if (Volatile.Read(ref RunningHandlers) == 0 && _queue.Count == 0)
                        return;
                }
            }
        }

        /// <summary>
        /// Runs one command and lets the app settle; false for quit.
        /// </summary>
        public bool Run(string command)
        {
            var words = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            Screen();
            var number = words.Length > 1 && int.TryParse(words[1], out var parsed) ? parsed : 0;
            var (control, row) = number >= 1 && number <= _controls.Count ? _controls[number - 1] : (null, 0);
            switch (words.FirstOrDefault())
            {
                case "tap" when control != null:
                    Tap(control, row);
                    break;
                case "type" when control is Entry entry:
                    entry.Text = words.Length > 2 ? words[2] : "";
                    break;
                case "pick" when control is Picker picker && words.Length > 2 && int.TryParse(words[2], out var index):
                    picker.SelectedIndex = index;
                    break;
                case "back":
                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                        PopupNavigation.Instance.PopAsync();
                    else
                        App.MainPage.SendBackButtonPressed();
                    break;
                case "sleep":
                    // Android calls OnPause before OnStop when an app leaves the screen. Here only
                    // OnStop is called.
                    _system.CallActivityOnStop(_activity);
                    break;
                case "resume":
                    _system.CallActivityOnRestart(_activity);
                    // Android calls OnResume after this OnStart. Here the restart ends at OnStart.
                    _system.CallActivityOnStart(_activity);
                    break;
                case "show":
                case null:
                    break;
                case "quit":
                    return false;
                default:
                    Console.WriteLine($"[phone] commands: {Commands}");
                    break;
            }
            Settle();
            return true;
        }

        void Tap(Element element, int row)
        {
            if (element is VisualElement visual && !visual.IsEnabled)
                return;
            switch (element)
            {
                case ListView list:
                    list.NotifyRowTapped(0, row, null);
                    break;
                case Button button:
                    ((IButtonController)button).SendClicked();
                    break;
                case ImageButton imageButton:
                    ((IButtonController)imageButton).SendClicked();
                    break;
                case WebView webView:
                    Load(webView, _pages[webView].Links[row].Url);
                    break;
                case View view:
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped(view);
                    break;
            }
        }

        /// <summary>
        /// The top popup, else the top page, as text.
        /// </summary>
        public string Screen()
        {
            _controls.Clear();
            var popups = PopupNavigation.Instance.PopupStack;
            Page page = popups.Count > 0 ? popups[popups.Count - 1] : App.MainPage;
            while (page is NavigationPage navigation)
                page = navigation.CurrentPage;
            var screen = new StringBuilder($"==== {page.Title ?? ""} ====\n");
            Show(page, screen);
            return screen.ToString();
        }

        void Show(Element element, StringBuilder screen)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            var disabled = element is VisualElement { IsEnabled: false } ? " (disabled)" : "";
            switch (element)
            {
                case Label label when !string.IsNullOrEmpty(label.Text):
                    screen.AppendLine(label.Text);
                    break;
                case Button button:
                    screen.AppendLine($"[{Number(button)}] <{button.Text}>{disabled}");
                    break;
                case ImageButton imageButton:
                    screen.AppendLine($"[{Number(imageButton)}] <{ImageName(imageButton.Source)}>{disabled}");
                    break;
                case Entry entry:
                    var text = entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text;
                    screen.AppendLine($"[{Number(entry)}] {entry.Placeholder}: [{text}]");
                    break;
                case Picker picker:
                    screen.AppendLine($"[{Number(picker)}] {picker.Title}: " +
                        string.Join(" | ", picker.Items.Select((item, index) => index == picker.SelectedIndex ? $"{index}={item} (selected)" : $"{index}={item}")));
                    break;
                case ActivityIndicator indicator when indicator.IsRunning:
                    screen.AppendLine("(loading...)");
                    break;
                case WebView webView when webView.Source is UrlWebViewSource url:
                    if (!_pages.TryGetValue(webView, out var page))
                    {
                        _pages[webView] = page = new WebPage(url.Url, null, null);
                        Load(webView, url.Url);
                    }
                    screen.AppendLine($"web page: {page.Url}");
                    if (page.Text != null)
                        screen.AppendLine(page.Text);
                    for (var link = 0; link < (page.Links?.Count ?? 0); link++)
                    {
                        _controls.Add((webView, link));
                        screen.AppendLine($"[{_controls.Count}] <{page.Links[link].Text}>");
                    }
                    break;
                case WebView webView:
                    screen.AppendLine("web page: " + (webView.Source is HtmlWebViewSource html ? PageText(html.Html) : "(none)"));
                    break;
                case ListView list:
                    var row = 0;
                    foreach (var cell in ((ITemplatedItemsView<Cell>)list).TemplatedItems)
                    {
                        _controls.Add((list, row++));
                        var item = new StringBuilder();
                        Show(((ViewCell)cell).View, item);
                        screen.AppendLine($"[{_controls.Count}] " + item.ToString().Trim().Replace("\n", " / "));
                    }
                    return;
                case Image image when image.GestureRecognizers.Count > 0:
                    screen.AppendLine($"[{Number(image)}] <{ImageName(image.Source)}>");
                    break;
                case Image image when element.GetType() != typeof(Image):
                    screen.AppendLine($"({element.GetType().Name} {ImageName(image.Source)}, turned {image.Rotation % 360:0} degrees)");
                    break;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Show(child, screen);
        }

        static string PageText(string html) =>
            Regex.Replace(Regex.Replace(html, "<head>.*</head>|<[^>]+>", " ", RegexOptions.Singleline), @"\s+", " ").Trim();

        /// <summary>
        /// A page's links: each address, made absolute against the page's, with its text.
        /// </summary>
        static List<(string Url, string Text)> Links(string url, string html) =>
            Regex.Matches(html, @"<a\s[^>]*href=""([^""]*)""[^>]*>(.*?)</a>", RegexOptions.Singleline)
                .Select(link => (new Uri(new Uri(url), link.Groups[1].Value).ToString(), PageText(link.Groups[2].Value))).ToList();

        /// <summary>
        /// As Android's WebView: Navigating first (a handler may cancel, and the page stays as it
        /// was), then the page is fetched and Navigated tells how it went: any HTTP answer is
        /// Success, no connection Failure, and no answer in time Timeout.
        /// </summary>
        void Load(WebView webView, string url)
        {
            var source = new UrlWebViewSource { Url = url };
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            webView.SendNavigating(navigating);
            if (navigating.Cancel)
                return;
            _pages[webView] = new WebPage(url, null, null);
            Interlocked.Increment(ref RunningHandlers);
            Task.Run(async () =>
            {
                var page = new WebPage(url, null, null);
                var result = WebNavigationResult.Success;
                try
                {
                    using var response = await _web.GetAsync(url);
                    var html = await response.Content.ReadAsStringAsync();
                    page = new WebPage(url, PageText(html), Links(url, html));
                }
                catch (HttpRequestException)
                {
                    result = WebNavigationResult.Failure;
                }
                catch (TaskCanceledException)
                {
                    result = WebNavigationResult.Timeout;
                }
                Post(() =>
                {
                    _pages[webView] = page;
                    webView.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, result));
                }, true);
                Interlocked.Decrement(ref RunningHandlers);
            });
        }

        record WebPage(string Url, string Text, List<(string Url, string Text)> Links);

        int Number(Element element)
        {
            _controls.Add((element, 0));
            return _controls.Count;
        }

        /// <summary>
        /// The embedded resource an image comes from, as its file name.
        /// </summary>
        static string ImageName(ImageSource source) => ResourceName((source as StreamImageSource)?.Stream) ?? "image";

        static string ResourceName(Delegate loader)
        {
            var values = loader?.Target?.GetType().GetFields().Select(field => field.GetValue(loader.Target)).ToList();
            return values?.OfType<string>().Select(name => name.Replace("WELRIVIA.Assets.", "").Replace(".png", "")).FirstOrDefault()
                ?? values?.OfType<Delegate>().Select(ResourceName).FirstOrDefault(name => name != null);
        }
    }
}
