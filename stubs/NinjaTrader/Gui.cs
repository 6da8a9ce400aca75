// Stand-in of the NinjaTrader 8 API, so that the indicator builds here. Not the real host.
using System.Windows.Media;
using SharpDX.Mathematics.Interop;

namespace NinjaTrader.Gui
{
    // Saves a brush with the workspace as text, and reads it back.
    public static class Serialize
    {
        public static string BrushToString(Brush brush)
        {
            return new BrushConverter().ConvertToString(brush);
        }

        public static Brush StringToBrush(string value)
        {
            return (Brush)new BrushConverter().ConvertFromString(value);
        }
    }

    public static class DxExtensions
    {
        // A WPF solid colour brush as a Direct2D brush of the same colour and opacity.
        public static SharpDX.Direct2D1.Brush ToDxBrush(this Brush brush, SharpDX.Direct2D1.RenderTarget renderTarget)
        {
            Color c = ((SolidColorBrush)brush).Color;
            return new SharpDX.Direct2D1.SolidColorBrush(renderTarget,
                new RawColor4(c.R / 255f, c.G / 255f, c.B / 255f, c.A / 255f * (float)brush.Opacity));
        }
    }
}

namespace NinjaTrader.Core
{
    // The process-wide Direct2D and DirectWrite factories that all chart drawing shares.
    public static class Globals
    {
        public static readonly SharpDX.Direct2D1.Factory D2DFactory = new SharpDX.Direct2D1.Factory();
        public static readonly SharpDX.DirectWrite.Factory DirectWriteFactory = new SharpDX.DirectWrite.Factory();
    }
}
