// Stand-in for Xamarin.Forms.PancakeView (not served here): a ContentView that keeps its corner,
// shadow and gradient settings; drawing them is the renderer's part, which isn't rebuilt.
using System.Collections.Generic;

namespace Xamarin.Forms.PancakeView
{
    public class PancakeView : ContentView
    {
        public CornerRadius CornerRadius { get; set; }
        public DropShadow Shadow { get; set; }
        public GradientStopCollection BackgroundGradientStops { get; set; }
    }

    public class DropShadow
    {
        public Color Color { get; set; }
        public Point Offset { get; set; }
        public float Opacity { get; set; }
    }

    public class GradientStop
    {
        public Color Color { get; set; }
        public float Offset { get; set; }
    }

    public class GradientStopCollection : List<GradientStop>
    {
    }
}
