// Stand-in of the NinjaTrader 8 API, so that the indicator builds here. Not the real host.
// ChartControl is a real WPF element, for its Dispatcher and InvalidateVisual.
using System;
using System.Windows;

namespace NinjaTrader.Gui.Chart
{
    public class ChartControlProperties
    {
        public float BarDistance { get; set; }
    }

    public class ChartControl : FrameworkElement
    {
        public ChartControl()
        {
            Properties = new ChartControlProperties();
        }

        public ChartControlProperties Properties { get; private set; }

        // Bar centres, BarDistance apart, from the first bar the chart shows.
        public int GetXByBarIndex(ChartBars chartBars, int barIndex)
        {
            return (int)Math.Round((barIndex - chartBars.FromIndex + 0.5) * Properties.BarDistance);
        }
    }

    /// <summary>
    /// The price axis: MaxValue at the top (y 0), MinValue at the bottom (y Height).
    /// </summary>
    public class ChartScale
    {
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
        public int Height { get; set; }

        public int GetPixelsForDistance(double distance)
        {
            return (int)Math.Round(distance * Height / (MaxValue - MinValue));
        }

        public int GetYByValue(double value)
        {
            return (int)Math.Round((MaxValue - value) * Height / (MaxValue - MinValue));
        }
    }

    public class ChartPanel
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int W { get; set; }
    }

    // The range of bar indexes the chart shows.
    public class ChartBars
    {
        public int FromIndex { get; set; }
        public int ToIndex { get; set; }
    }
}
