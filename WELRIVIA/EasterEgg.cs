/*
 * Changing IsRunning calls Turn. When IsRunning is now true, Turn commits a linear 0-to-360
 * Rotation animation under the name Turn. Its repeat callback rereads IsRunning after every turn,
 * so the spinning goes on only as long as that property stays true.
 */
using Xamarin.Forms;

namespace WELRIVIA
{
    /// <summary>
    /// An image that keeps turning while IsRunning is true, one turn every RotationLength ms.
    /// </summary>
    public class EasterEgg : Image
    {
        public static readonly BindableProperty IsRunningProperty =
            BindableProperty.Create(nameof(IsRunning), typeof(bool), typeof(EasterEgg), false,
                propertyChanged: (bindable, oldValue, newValue) => ((EasterEgg)bindable).Turn());

        public static readonly BindableProperty RotationLengthProperty =
            BindableProperty.Create(nameof(RotationLength), typeof(int), typeof(EasterEgg), 1000);

        public bool IsRunning
        {
            get => (bool)GetValue(IsRunningProperty);
            set => SetValue(IsRunningProperty, value);
        }

        public int RotationLength
        {
            get => (int)GetValue(RotationLengthProperty);
            set => SetValue(RotationLengthProperty, value);
        }

        void Turn()
        {
            // Switching IsRunning off commits nothing. The running animation ends when its current
            // turn completes and the repeat callback reads false.
            if (IsRunning)
                new Animation(v => Rotation = v, 0, 360).Commit(this, nameof(Turn), 16, (uint)RotationLength, Easing.Linear, repeat: () => IsRunning);
        }
    }
}
