// Stand-in for the Expander of Xamarin.CommunityToolkit.UI.Views (not served here): a header
// that toggles IsExpanded when tapped and raises Tapped; the content shows only while expanded.
using System;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public class Expander : ContentView
    {
        public static readonly BindableProperty IsExpandedProperty =
            BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false,
                propertyChanged: (bindable, oldValue, newValue) => ((Expander)bindable).ShowContent());

        readonly StackLayout _layout = new StackLayout();
        readonly TapGestureRecognizer _headerTap = new TapGestureRecognizer();
        View _header;
        View _content;

        public event EventHandler Tapped;

        public Expander()
        {
            _headerTap.Tapped += (s, e) =>
            {
                IsExpanded = !IsExpanded;
                Tapped?.Invoke(this, EventArgs.Empty);
            };
            base.Content = _layout;
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        public View Header
        {
            get => _header;
            set
            {
                if (_header != null)
                {
                    _header.GestureRecognizers.Remove(_headerTap);
                    _layout.Children.Remove(_header);
                }
                _header = value;
                _header.GestureRecognizers.Add(_headerTap);
                _layout.Children.Insert(0, _header);
            }
        }

        public new View Content
        {
            get => _content;
            set
            {
                if (_content != null)
                    _layout.Children.Remove(_content);
                _content = value;
                _layout.Children.Add(_content);
                ShowContent();
            }
        }

        /// <summary>
        /// Content shows and hides at once through IsVisible here, while the toolkit's Expander
        /// animates expanding and collapsing over ExpandAnimationLength and
        /// CollapseAnimationLength.
        /// </summary>
        void ShowContent()
        {
            if (_content != null)
                _content.IsVisible = IsExpanded;
        }
    }
}
