// Does the NinjaTrader 8 host's part for TapePrintLite, through the stand-in in stubs/NinjaTrader/:
// defaults, a replayed tick tape, a few live ticks, one frame drawn to footprint.png, teardown.
// Needs Windows with .NET Framework 4.8 for WPF and Direct2D.
using System;
using System.Windows.Threading;
using NinjaTrader.Cbi;
using NinjaTrader.Core;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.Indicators;
using SharpDX.Direct2D1;
using SharpDX.WIC;

namespace Example
{
    public static class Program
    {
        private static readonly Random Tape = new Random(7);
        private static double price = 100.00;

        [STAThread]
        public static void Main()
        {
            var indicator = new TapePrintLite();
            indicator.SetState(State.SetDefaults);

            var chartControl = new ChartControl();
            chartControl.Properties.BarDistance = 60;
            indicator.Bars = new Bars { IsTickReplay = true };
            indicator.TickSize = 0.25;
            indicator.ChartControl = chartControl;
            indicator.ChartPanel = new ChartPanel();
            indicator.ChartBars = new ChartBars();

            indicator.SetState(State.Historical);
            for (int bar = 0; bar < 3; bar++) Trade(indicator, bar, 12);
            indicator.SetState(State.Realtime);
            Trade(indicator, 3, 4);

            // Runs what the indicator queued on the chart's dispatcher.
            chartControl.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));

            Bars bars = indicator.Bars;
            indicator.ChartBars.ToIndex = bars.Count - 1;
            var chartScale = new ChartScale { MinValue = double.MaxValue, MaxValue = double.MinValue, Height = 600 };
            for (int i = 0; i < bars.Count; i++)
            {
                chartScale.MinValue = Math.Min(chartScale.MinValue, bars.GetLow(i) - 2);
                chartScale.MaxValue = Math.Max(chartScale.MaxValue, bars.GetHigh(i) + 2);
            }
            indicator.ChartPanel.W = (int)(bars.Count * chartControl.Properties.BarDistance);
            Draw(indicator, chartControl, chartScale);

            indicator.SetState(State.Terminated);
        }

        // A bar of trades a tick or two apart. Before each one the quote stands a tick either side of
        // the last trade: a move hits the bid or the ask, and an unchanged price is left to the tick rule.
        private static void Trade(TapePrintLite indicator, int bar, int ticks)
        {
            for (int t = 0; t < ticks; t++)
            {
                indicator.ProcessMarketData(new MarketDataEventArgs { MarketDataType = MarketDataType.Bid, Price = price - 0.25 });
                indicator.ProcessMarketData(new MarketDataEventArgs { MarketDataType = MarketDataType.Ask, Price = price + 0.25 });
                price += 0.25 * Tape.Next(-2, 3);
                indicator.Bars.AddTick(price, Tape.Next(1, 40), t == 0);
                indicator.Bars.IsFirstBarOfSession = bar == 0;
                indicator.CurrentBar = bar;
                indicator.IsFirstTickOfBar = t == 0;
                indicator.ProcessBarUpdate();
            }
        }

        // One frame into an offscreen Direct2D target, saved as footprint.png.
        private static void Draw(TapePrintLite indicator, ChartControl chartControl, ChartScale chartScale)
        {
            using (var wic = new ImagingFactory())
            using (var bitmap = new SharpDX.WIC.Bitmap(wic, indicator.ChartPanel.W, chartScale.Height, SharpDX.WIC.PixelFormat.Format32bppPBGRA, BitmapCreateCacheOption.CacheOnLoad))
            using (var target = new WicRenderTarget(Globals.D2DFactory, bitmap, new RenderTargetProperties()))
            {
                indicator.RenderTarget = target;
                target.BeginDraw();
                target.Clear(new SharpDX.Color4(0, 0, 0, 1));
                indicator.Render(chartControl, chartScale);
                target.EndDraw();

                using (var stream = new WICStream(wic, "footprint.png", SharpDX.IO.NativeFileAccess.Write))
                using (var encoder = new PngBitmapEncoder(wic, stream))
                using (var frame = new BitmapFrameEncode(encoder))
                {
                    frame.Initialize();
                    frame.SetSize(indicator.ChartPanel.W, chartScale.Height);
                    var format = SharpDX.WIC.PixelFormat.FormatDontCare;
                    frame.SetPixelFormat(ref format);
                    frame.WriteSource(bitmap);
                    frame.Commit();
                    encoder.Commit();
                }
            }
        }
    }
}
