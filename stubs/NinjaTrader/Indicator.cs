// Stand-in of the NinjaTrader 8 API, so that the indicator builds here. Not the real host:
// only the members that TapePrintLite calls, and the host-side members that start it.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;

namespace NinjaTrader.NinjaScript
{
    /// <summary>
    /// Only four states exist in this stub, while NinjaTrader 8 also passes through others such as
    /// Configure, DataLoaded and Transition, so code keyed to those states never runs here.
    /// </summary>
    public enum State
    {
        SetDefaults,
        Historical,
        Realtime,
        Terminated
    }

    /// <summary>
    /// Only OnEachTick is defined here, while NinjaTrader 8 also offers OnBarClose and
    /// OnPriceChange.
    /// </summary>
    public enum Calculate
    {
        OnEachTick
    }

    public enum MaximumBarsLookBack
    {
        Infinite
    }

    /// <summary>
    /// A bar value read by bars ago from the current bar.
    /// </summary>
    public class PriceSeries
    {
        private readonly Indicators.Indicator owner;
        private readonly Func<int, double> valueAt;

        public PriceSeries(Indicators.Indicator owner, Func<int, double> valueAt)
        {
            this.owner = owner;
            this.valueAt = valueAt;
        }

        public double this[int barsAgo] { get { return valueAt(owner.CurrentBar - barsAgo); } }
    }

    /// <summary>
    /// Per-bar brush overrides, read and set by bars ago from the current bar. Null is no override.
    /// </summary>
    public class BrushSeries
    {
        private readonly Indicators.Indicator owner;
        private readonly Dictionary<int, Brush> brushes = new Dictionary<int, Brush>();

        public BrushSeries(Indicators.Indicator owner)
        {
            this.owner = owner;
        }

        public Brush this[int barsAgo]
        {
            get { Brush b; brushes.TryGetValue(owner.CurrentBar - barsAgo, out b); return b; }
            set { brushes[owner.CurrentBar - barsAgo] = value; }
        }
    }
}

namespace NinjaTrader.NinjaScript.Indicators
{
    public class Indicator
    {
        public Indicator()
        {
            Close = new PriceSeries(this, i => Bars.GetClose(i));
            Volume = new PriceSeries(this, i => Bars.GetVolume(i));
            BarBrushes = new BrushSeries(this);
            CandleOutlineBrushes = new BrushSeries(this);
            UserControlCollection = new List<UIElement>();
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public Calculate Calculate { get; set; }
        public bool IsOverlay { get; set; }
        public bool DrawOnPricePanel { get; set; }
        public bool DisplayInDataBox { get; set; }
        public bool PaintPriceMarkers { get; set; }
        public bool IsSuspendedWhileInactive { get; set; }
        public MaximumBarsLookBack MaximumBarsLookBack { get; set; }

        public State State { get; private set; }
        public int BarsInProgress { get; set; }
        public int CurrentBar { get; set; }
        public bool IsFirstTickOfBar { get; set; }
        public Bars Bars { get; set; }
        public double TickSize { get; set; }
        public PriceSeries Close { get; private set; }
        public PriceSeries Volume { get; private set; }

        public BrushSeries BarBrushes { get; private set; }
        public BrushSeries CandleOutlineBrushes { get; private set; }
        public Brush BarBrush { get { return BarBrushes[0]; } set { BarBrushes[0] = value; } }
        public Brush CandleOutlineBrush { get { return CandleOutlineBrushes[0]; } set { CandleOutlineBrushes[0] = value; } }

        public ChartControl ChartControl { get; set; }
        public ChartPanel ChartPanel { get; set; }
        public ChartBars ChartBars { get; set; }
        public List<UIElement> UserControlCollection { get; private set; }
        public SharpDX.Direct2D1.RenderTarget RenderTarget { get; set; }
        public bool IsInHitTest { get; set; }

        // NinjaScript Output window: the console here.
        public void Print(string text)
        {
            Console.WriteLine(text);
        }

        protected virtual void OnStateChange() { }
        protected virtual void OnBarUpdate() { }
        protected virtual void OnMarketData(MarketDataEventArgs e) { }
        protected virtual void OnRender(ChartControl chartControl, ChartScale chartScale) { }

        // Host side: what NinjaTrader 8 does to drive an indicator.
        public void SetState(State state)
        {
            State = state;
            OnStateChange();
        }

        public void ProcessBarUpdate()
        {
            OnBarUpdate();
        }

        public void ProcessMarketData(MarketDataEventArgs e)
        {
            OnMarketData(e);
        }

        public void Render(ChartControl chartControl, ChartScale chartScale)
        {
            OnRender(chartControl, chartScale);
        }
    }
}
