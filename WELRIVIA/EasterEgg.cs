using Xamarin.Forms;

namespace WELRIVIA
{
    /// <summary>
    /// An image that keeps turning while IsRunning is true, one turn every RotationLenght ms.
    /// </summary>
    public class EasterEgg : Image
    {
        public static readonly BindableProperty IsRunningProperty =
            BindableProperty.Create(nameof(IsRunning), typeof(bool), typeof(EasterEgg), false,
                propertyChanged: (bindable, oldValue, newValue) => ((EasterEgg)bindable).Turn());

        public static readonly BindableProperty RotationLenghtProperty =
            BindableProperty.Create(nameof(RotationLenght), typeof(int), typeof(EasterEgg), 1000);

        public bool IsRunning
        {
            get => (bool)GetValue(IsRunningProperty);
            set => SetValue(IsRunningProperty, value);
        }

        public int RotationLenght
        {
            get => (int)GetValue(RotationLenghtProperty);
            set => SetValue(RotationLenghtProperty, value);
        }

        void Turn()
        {
            if (IsRunning)
                new Animation(v => Rotation = v, 0, 360).Commit(this, nameof(Turn), 16, (uint)RotationLenght, Easing.Linear, repeat: () => IsRunning);
        }
    }
}
