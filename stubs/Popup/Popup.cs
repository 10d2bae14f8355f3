// Stand-in for Rg.Plugins.Popup (not served here): the popup page, the settings of its scale
// animation and a popup stack that lies over the app's main page. Only the members the app calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>
        /// On Android this hooks the popups into the activity; the stand-in's popup stack lies
        /// over the main page by itself, so there is nothing to set up.
        /// </summary>
        public static void Init(Android.Content.Context context)
        {
        }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>
    /// A page shown over the main page while it is on the popup stack.
    /// </summary>
    public class PopupPage : ContentPage
    {
        public ScaleAnimation Animation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Animations
{
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom
    }

    /// <summary>
    /// How a popup scales in and out; the stand-in shows popups at once, so it only keeps the values.
    /// </summary>
    public class ScaleAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        /// <summary>
        /// The open popups, the topmost last.
        /// </summary>
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();

        class PopupStackNavigation : IPopupNavigation
        {
            readonly List<PopupPage> _popupStack = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack => _popupStack;

            public Task PushAsync(PopupPage page, bool animate = true)
            {
                page.Parent = Application.Current.MainPage;
                _popupStack.Add(page);
                page.SendAppearing();
                return Task.CompletedTask;
            }

            public Task PopAsync(bool animate = true)
            {
                if (_popupStack.Count == 0)
                    throw new InvalidOperationException("No page in the popup stack");
                var page = _popupStack[_popupStack.Count - 1];
                _popupStack.RemoveAt(_popupStack.Count - 1);
                page.SendDisappearing();
                page.Parent = null;
                return Task.CompletedTask;
            }
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtensions
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true)
        {
            return PopupNavigation.Instance.PushAsync(page, animate);
        }
    }
}
