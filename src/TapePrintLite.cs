/*
 * Builds an order-flow footprint over a NinjaTrader price chart from tick data. OnMarketData keeps
 * the latest bid and ask. OnBarUpdate turns each tick's growth in bar volume into one buy or sell
 * print, and Add files that print into a per-bar FpBar keyed by price level, all under fpLock.
 * OnRender snapshots the visible bars under the same lock, fits the layout to the bar spacing with
 * ComputeLayout, and Draw uses Analyze to find the POC, value area and imbalances before it paints
 * cells, profile, candle and statistics. A chart button and property-grid entries build a purchase
 * link that carries a hashed machine identifier.
 */
#region Using declarations
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Core;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using DxBrush = SharpDX.Direct2D1.Brush;
using Brush = System.Windows.Media.Brush;
using FontWeight = SharpDX.DirectWrite.FontWeight;
using FontStyle = SharpDX.DirectWrite.FontStyle;
using TextAlignment = SharpDX.DirectWrite.TextAlignment;
using DashStyle = SharpDX.Direct2D1.DashStyle;
#endregion

// TapePrint LITE - order-flow footprint
// LITE = open core (free): bid x ask, POC, volume profile, single + stacked
// (within-bar) imbalances, bar statistics, styles, filters.
// Nothing phones home. The Pro build (TapePrint Pro) adds absorption
// markers, support/resistance zones, whale volume, pullback bar and the
// price grid.
// Cell semantics: TWO-column mode = bid|ask side by side. In Delta/Volume
// styles the single cell shows ask - bid or ask + bid.

namespace NinjaTrader.NinjaScript.Indicators
{
    /// <summary>
    /// Indicator whose live state is the per-bar footprint dictionary plus a few quote and
    /// tick-rule fields. It runs with Calculate.OnEachTick so OnBarUpdate sees every tick, and it
    /// paints the footprint itself in OnRender.
    /// </summary>
    public class TapePrintLite : Indicator
    {
        #region Pro button and buy link

        // Clickable "Get Pro" button on the chart. It opens the purchase
        // page in the default browser with the buy link. The Machine ID is
        // an anonymous, one-way (SHA-256) derivation carried in the link
        // only when the button is clicked.
        private const string BuyGroup = "0. Get Pro";
        private const string BuyButtonText = "Get TapePrint Pro";
        /// <summary>
        /// Base address of the purchase page; BuyLinkFor appends the machine identifier to it as
        /// the m query parameter.
        /// </summary>
        private const string BuyUrl = "https://tapeprint-pro.example/buy-pro.html";

        /// <summary>
        /// Process-wide cache shared by every instance of the indicator; once it is set,
        /// GetMachineId returns it without reading the registry again.
        /// </summary>
        private static string machineIdCache;
        private Button buyButton;

        /// <summary>
        /// Derives a short identifier. It reads MachineGuid from the 64-bit registry view, falls
        /// back to the machine name when that value is missing or unreadable, hashes a fixed prefix
        /// plus the upper-cased value with SHA-256, and keeps only the first 8 of the 32 hash
        /// bytes.
        /// </summary>
        private static string GetMachineId()
        {
            if (machineIdCache != null) return machineIdCache;
            // Stays empty if the key or the value is absent or the registry read throws; the empty
            // string then selects the machine-name fallback below.
            string raw = "";
            try
            {
                // Opening the 64-bit view explicitly reads the same key whether the host process
                // runs as 32-bit or 64-bit.
                using (var view = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
                using (var k1 = view.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                    if (k1 != null) raw = (k1.GetValue("MachineGuid") as string) ?? "";
            }
            catch { }
            if (raw.Length == 0) raw = Environment.MachineName;
            byte[] sha;
            using (var sha256 = System.Security.Cryptography.SHA256.Create())
                sha = sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes("TPv1|" + raw.ToUpperInvariant()));
            // BitConverter.ToString gives upper-case byte pairs separated by dashes; removing the
            // dashes leaves 16 hex characters from the first 8 hash bytes.
            string hex = BitConverter.ToString(sha, 0, 8).Replace("-", "");
            // Regrouped into four blocks of four, so the result always has 19 characters in the
            // form XXXX-XXXX-XXXX-XXXX.
            machineIdCache = hex.Substring(0, 4) + "-" + hex.Substring(4, 4) + "-" + hex.Substring(8, 4) + "-" + hex.Substring(12, 4);
            return machineIdCache;
        }

        private static string BuyLinkFor()
        {
            // The link is rebuilt on every call, but the identifier part comes from the cache, so
            // repeated reads from the property grid stay cheap.
            return BuyUrl + "?m=" + GetMachineId();
        }

        // The button needs the chart visual tree, which is not built until
        // the chart is up.
        private void AddBuyButton()
        {
            // Every failure is swallowed, so a chart that refuses the control simply shows no
            // button and rendering goes on.
            try
            {
                // This guard makes repeated calls harmless: only the first call that succeeds adds
                // a button.
                if (buyButton != null || ChartControl == null) return;
                // The button is placed through its Margin, 52 px below and 10 px to the right of
                // the panel's top-left corner, with 0 as the origin while the panel is not known
                // yet.
                double topY = (ChartPanel != null ? ChartPanel.Y : 0) + 52;
                double leftX = (ChartPanel != null ? ChartPanel.X : 0) + 10;
                var b = new Button
                {
                    Content = BuyButtonText,
                    Padding = new Thickness(12, 5, 12, 5),
                    Margin = new Thickness(leftX, topY, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Background = System.Windows.Media.Brushes.DarkOrange,
                    Foreground = System.Windows.Media.Brushes.Black,
                    FontWeight = FontWeights.Bold,
                    Cursor = System.Windows.Input.Cursors.Hand,
                    ToolTip = "Opens the TapePrint Pro purchase page in your browser. Your Machine ID (an anonymous code derived from this PC) is sent to us in the link, only when you click, and is only used to make your key."
                };
                // The handler is detached again in RemoveBuyButton before the control is removed.
                b.Click += OnBuyClick;
                // The field is set only after Add succeeds, so if Add throws the field stays null
                // and a later call can try again.
                UserControlCollection.Add(b);
                buyButton = b;
            }
            catch { }
        }

        private void OnBuyClick(object sender, System.Windows.RoutedEventArgs e)
        {
            OpenBuyPage();
        }

        private void OpenBuyPage()
        {
            try
            {
                // With UseShellExecute, Windows hands the URL to the default browser instead of
                // trying to start it as a program.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(BuyLinkFor()) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // When no browser can be started, the full link goes to the NinjaScript Output
                // window so it can be copied by hand.
                Print("Could not open the browser. Open this link yourself: " + BuyLinkFor() + "  (" + ex.Message + ")");
            }
        }

        private void RemoveBuyButton()
        {
            try
            {
                // The field is cleared before the removal is queued, so a second call finds null
                // and returns at once.
                var b = buyButton;
                if (b == null) { return; }
                buyButton = null;
                // The detach and the removal are queued on the dispatcher that owns the button,
                // because the control can only be touched from its own UI thread.
                b.Dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        b.Click -= OnBuyClick;
                        UserControlCollection.Remove(b);
                    }
                    catch { }
                });
            }
            catch { }
        }
        #endregion
        #region fields / state

        /// <summary>
        /// Footprint per bar index (CurrentBar). OnBarUpdate writes it and Draw reads it, so both
        /// go through fpLock. During history replay, HistoryBars trimming removes the oldest
        /// entries.
        /// </summary>
        private readonly Dictionary<int, FpBar> fp = new Dictionary<int, FpBar>();
        /// <summary>
        /// Also held while sessStarts and trimDelta are written in OnBarUpdate and read in Draw.
        /// </summary>
        private readonly object fpLock = new object();

        /// <summary>
        /// Started on the first historical tick and stopped on entering Realtime, so the load time
        /// is reported once.
        /// </summary>
        private System.Diagnostics.Stopwatch swLoad;
        /// <summary>
        /// Counts historical OnBarUpdate calls; with tick replay and OnEachTick that is one call
        /// per replayed tick.
        /// </summary>
        private long loadTicks;

        /// <summary>
        /// Previous trade price used by the tick rule. It is updated even for prints that the size
        /// filter then drops.
        /// </summary>
        private double lastPrice;
        private double mdBid, mdAsk;     // current best bid / ask from market data
        /// <summary>
        /// Starts at 0. Until a trade first moves the price, an unclassified print keeps dir 0, and
        /// Add books that as a buy.
        /// </summary>
        private int lastDir;             // for tick rule on trade prices
        private bool errorLogged;         // log the first error only

        // HistoryBars: bars dropped during history replay. Kept as their own
        // bid/ask net so the cumulative delta of the bars that stay stays
        // continuous across the trimmed region.
        private readonly Dictionary<int, long> trimDelta = new Dictionary<int, long>();
        /// <summary>
        /// OnRender reads it to size the cumulative-delta font, but Draw recomputes it afterwards,
        /// so a change in width shows on the next frame.
        /// </summary>
        private int cumChars = 9;        // widest cumulative-delta line (chars)

        /// <summary>
        /// Filled as bars are first seen. Draw walks back to the nearest entry to find where the
        /// running cumulative delta restarts.
        /// </summary>
        private readonly HashSet<int> sessStarts = new HashSet<int>();   // first bar of each session

        // Auto-fit layout chosen per frame (set in OnRender before Draw).
        private float lyColW = 36, lyBodyW = 4, lyProfW = 28;
        /// <summary>
        /// lyProf and lyNumbers record what fits on screen, which is separate from the ShowProfile
        /// setting. ComputeLayout resets all of these every frame before it narrows them.
        /// </summary>
        private bool lyProf = true, lyNumbers = true;
        /// <summary>
        /// 2 shows every enabled statistic, 1 shows only the delta line, and 0 shows none; the
        /// value is chosen from the space between bars.
        /// </summary>
        private int lyStatsMode = 2;
        /// <summary>
        /// True when the columns would be under 3 px wide. DrawFootprint is then skipped and only a
        /// wider candle body is painted.
        /// </summary>
        private bool lyThin;

        #endregion

        #region classes

        /// <summary>
        /// Volume traded at one price level, split into sell-side prints (Bid) and buy-side prints
        /// (Ask).
        /// </summary>
        private class Row
        {
            public long Bid;
            public long Ask;
        }

        /// <summary>
        /// Accumulated footprint of one chart bar: rows keyed by level number in ascending order,
        /// plus the bar totals and the path of the running delta.
        /// </summary>
        private class FpBar
        {
            public readonly SortedDictionary<int, Row> Rows = new SortedDictionary<int, Row>();
            public long Bid, Ask;
            /// <summary>
            /// Cumulative Volume[0] of this bar as seen on the previous tick; the size traded on
            /// the next tick is the difference from it.
            /// </summary>
            public long LastVolume;
            public long RunDelta;        // cumulative (Ask - Bid) within this bar
            /// <summary>
            /// MinDelta and MaxDelta start at 0, so they also bracket the bar's opening state.
            /// Prints of +5 and then -12 move RunDelta to 5 and then -7, leaving a max of 5 and a
            /// min of -7.
            /// </summary>
            public long MinDelta;
            public long MaxDelta;
            /// <summary>
            /// These start at the opposite extremes so that the first Add replaces both.
            /// </summary>
            public double High = double.MinValue;
            public double Low = double.MaxValue;
            public double AvgRow;
            public bool Finalized;

            /// <summary>
            /// Deep copy made under fpLock so that Draw can read it after the lock is released.
            /// Rows are new objects, and the copy carries the totals and delta extremes that the
            /// renderer reads.
            /// </summary>
            public FpBar Copy()
            {
                var c = new FpBar { Bid = Bid, Ask = Ask, MinDelta = MinDelta, MaxDelta = MaxDelta, High = High, Low = Low, AvgRow = AvgRow };
                foreach (var kv in Rows) c.Rows[kv.Key] = new Row { Bid = kv.Value.Bid, Ask = kv.Value.Ask };
                return c;
            }
        }

        /// <summary>
        /// Analysis of one bar, rebuilt every frame by Analyze and consumed by DrawFootprint.
        /// </summary>
        private class BarInfo
        {
            /// <summary>
            /// Row keys in ascending price order, copied from the sorted dictionary.
            /// </summary>
            public int[] Keys;
            public Dictionary<int, Row> ByRow;
            /// <summary>
            /// Level key of the row with the highest total volume.
            /// </summary>
            public int PocRow;
            public int VaLow, VaHigh;     // row keys
            /// <summary>
            /// Level keys where buyers (ask prints) or sellers (bid prints) pass IsImbalance.
            /// </summary>
            public readonly HashSet<int> BuyImb = new HashSet<int>();
            public readonly HashSet<int> SellImb = new HashSet<int>();
            public readonly List<int[]> BuyStacks = new List<int[]>();    // runs of buy-imbalanced rows (low,high)
            public readonly List<int[]> SellStacks = new List<int[]>();
            public readonly List<int[]> AbsTop = new List<int[]>();
            public readonly List<int[]> AbsBottom = new List<int[]>();
            public bool UnfinishedTop, UnfinishedBottom;
            public bool HasWhale, WhaleBuyer;
            public int WhaleRow;
            /// <summary>
            /// These start at 1 rather than 0, so the shading and profile-width ratios never divide
            /// by zero.
            /// </summary>
            public long MaxCell = 1, MaxTot = 1;
        }

        private class Zone
        {
            public int StartBar;
            public int EndBar = -1;       // -1 = still alive
            public double Lo, Hi;
            public bool Support;
            public long Volume;
        }

        /// <summary>
        /// Per-frame bundle of Direct2D brushes, text formats and stroke styles. It is created near
        /// the top of OnRender and disposed in that method's finally block, so no device resource
        /// outlives a frame.
        /// </summary>
        private class Dx : IDisposable
        {
            /// <summary>
            /// Keyed by short names such as "text", "poc" or "stA" that Fill, Text and Outline look
            /// up; an unknown name throws.
            /// </summary>
            public readonly Dictionary<string, DxBrush> B = new Dictionary<string, DxBrush>();
            public TextFormat Cell, CellBold, Stat, StatCum, Grid, Whale;
            public StrokeStyle Dash, DashDot;

            /// <summary>
            /// The null checks let a partly built bundle be disposed after an exception in
            /// OnRender.
            /// </summary>
            public void Dispose()
            {
                foreach (DxBrush br in B.Values) if (br != null) br.Dispose();
                foreach (IDisposable d in new IDisposable[] { Cell, CellBold, Stat, StatCum, Grid, Whale, Dash, DashDot })
                    if (d != null) d.Dispose();
            }
        }
        #endregion
        #region lifecycle

        /// <summary>
        /// Lifecycle hook. SetDefaults seeds every property, Historical queues the chart button,
        /// Realtime widens bar spacing and reports the load time, and Terminated removes the button
        /// and clears the session bookkeeping.
        /// </summary>
        protected override void OnStateChange()
        {
            if (State == State.SetDefaults)
            {
                Description = "Order-flow footprint LITE: bid x ask, POC, profile, single + stacked imbalances. PRO adds absorption, zones, whales, pullback bar, grid. Needs Tick Replay.";
                Name = "TapePrintLite";
                // Needed because OnBarUpdate derives each trade from the change in Volume[0]
                // between consecutive calls.
                Calculate = Calculate.OnEachTick;      // tick by tick
                IsOverlay = true;
                DrawOnPricePanel = true;
                DisplayInDataBox = false;
                PaintPriceMarkers = false;
                IsSuspendedWhileInactive = false;
                // Infinite look-back lets barsAgo indexes such as BarBrushes[HistoryBars + 1]
                // reach bars of any age.
                MaximumBarsLookBack = MaximumBarsLookBack.Infinite;

                // Style = Bid x Ask (the Sierra Chart headline style)
                Style = TapePrintLiteStyle.BidAsk;
                Gradient = true;
                CellOpacity = 0.80;
                HighVolumeOpacity = 0.50;
                // 36 px columns, with the 4 px body and a 28 px profile plus its 7 px margin, need
                // 111 px of free space; the Realtime branch turns that into a Bar distance of 117.
                ColumnWidth = 36;
                MaxFontSize = 11;
                MinFontSize = 7;
                HideNativeBars = true;
                AutoFit = true;                 // pack footprint info into the visible bars
                AutoBarSpacing = true;          // widen Bar distance once when too narrow (never narrows)
                // Bar statistics: strip above each bar.
                ShowBarStatistics = true;
                StatsLocation = TapePrintLiteStatsLocation.AboveBar;
                StatsVolume = true;
                StatsDelta = true;
                StatsDeltaPct = false;
                StatsMinMaxDelta = false;
                StatsCumDelta = false;    // opt-in: needs Tick Replay from the session start to be meaningful, so not a silent default
                StatsFontSize = 11;

                ShowProfile = true;
                ProfileWidth = 28;
                // 0.682 means the value area grows until it holds at least 68.2% of the bar's
                // volume.
                ValueAreaPct = 0.682;
                ValueAreaOpacity = 0.20;

                ImbalanceMode = TapePrintLiteImbalanceMode.Horizontal;
                RatioMode = TapePrintLiteRatioMode.Multiplier;
                // A side with less than 50 volume can never be the strong side of an imbalance,
                // however lopsided the row is.
                HighSideMinVolume = 50;
                LowSideMinVolume = 0;
                LowSideMaxVolume = 0;
                ShowSingleImbalances = true;
                // In Multiplier mode the strong side must be at least 1.5 times the weak side.
                ImbalanceRatio = 1.5;
                ShowStackedImbalances = true;
                // Two imbalanced rows that are close enough together form a stack.
                StackNumber = 2;
                StackAllowGap = true;

                MinTradeVolume = 1;
                TicksPerLevel = 4;
                // Only the latest 30 bars keep their footprint during history replay.
                HistoryBars = 30;
                HighlightCurrentPrice = true;
                ShowProButton = true;

                // palette: dim gray cells, blue high-volume, turquoise asks,
                // orange bids, white text. Teal profile, yellow POC, cyan value area.
                TextBrush = Brushes.WhiteSmoke;
                CellBrush = Brushes.DimGray;
                HighVolumeBrush = Brushes.Blue;
                AskImbalanceBrush = Brushes.DarkTurquoise;
                BidImbalanceBrush = Brushes.Orange;
                StackAskBrush = Brushes.Turquoise;
                StackBidBrush = Brushes.Crimson;
                ProfileBrush = Brushes.Teal;
                PocBrush = Brushes.Yellow;
                ValueAreaBrush = Brushes.Cyan;
                UpBarBrush = Brushes.DarkTurquoise;
                DownBarBrush = Brushes.DarkOrange;
                StatAskBrush = Brushes.DarkTurquoise;
                StatBidBrush = Brushes.Orange;
                StatNeutralBrush = Brushes.WhiteSmoke;
                CurrentPriceBrush = Brushes.Silver;
            }
            else if (State == State.Historical)
            {
                // Add the Buy button once history is being processed, so the
                // chart's visual tree is up.
                if (ShowProButton && ChartControl != null)
                    ChartControl.Dispatcher.InvokeAsync(() => AddBuyButton());
            }
            else if (State == State.Realtime)
            {
                // Zoom-proof layout: if the chart's bar spacing is too
                // narrow for the footprint, widen Bar distance ONCE when the
                // history has loaded - only ever widening, never shrinking,
                // and auto-fit handles whatever still does not fit.
                if (AutoBarSpacing && ChartControl != null)
                {
                    // Derived footprint width: cell + body + columns + profile.
                    float want = Math.Min(160f, 6f + 2f * ColumnWidth + 4f
                        + (ShowProfile ? ProfileWidth + 7f : 0f));
                    // Both the check and the change run on the chart's UI thread. With the
                    // defaults (36 px columns, 28 px profile), want = 6 + 72 + 4 + 35 = 117 px.
                    // The 160 px cap leaves very wide settings to auto-fit.
                    ChartControl.Dispatcher.InvokeAsync(delegate
                    {
                        try
                        {
                            // Only ever widens: a Bar distance already at or above want is left as
                            // it is.
                            if (ChartControl != null && ChartControl.Properties.BarDistance < want)
                            {
                                ChartControl.Properties.BarDistance = want;
                                // Forces a redraw so the new spacing shows at once.
                                ChartControl.InvalidateVisual();
                            }
                        }
                        catch { }
                    });
                }
                // History load finished.
                if (swLoad != null)
                {
                    // swLoad is only set once a historical tick has been processed, so a chart
                    // with no replayed history prints nothing here.
                    swLoad.Stop();
                    Print(string.Format("TapePrint: history loaded in {0:0.0} s, {1:N0} ticks processed.",
                        swLoad.Elapsed.TotalSeconds, loadTicks));
                    swLoad = null;
                }
            }
            else if (State == State.Terminated)
            {
                // RemoveBuyButton returns at once when no button was added.
                RemoveBuyButton();
                sessStarts.Clear();
                trimDelta.Clear();
            }
        }
        #endregion
        #region bar path

        /// <summary>
        /// Turns each call into at most one trade print. It finds or creates the bar's FpBar,
        /// derives the traded size from the growth of Volume[0], classifies the print as buy or
        /// sell, and passes it to Add. Any exception is reported once and then swallowed.
        /// </summary>
        protected override void OnBarUpdate()
        {
            try
            {
                // Only the primary data series feeds the footprint.
                if (BarsInProgress != 0) { return; }
                if (State == State.Historical)
                {
                    if (swLoad == null) swLoad = System.Diagnostics.Stopwatch.StartNew();
                    loadTicks++;
                }

                // Keep NinjaTrader's own bars out of the way - TapePrint bars
                // are the footprint columns.
                if (HideNativeBars && IsFirstTickOfBar)
                {
                    // BarBrush colours only the current bar, so each bar is hidden from its first
                    // tick as it forms.
                    BarBrush = Brushes.Transparent;
                    CandleOutlineBrush = Brushes.Transparent;
                }

                // History load needs tick-replay bars to rebuild the profile;
                // realtime follows the live tape and works on any bar type.
                if (State == State.Historical && !Bars.IsTickReplay) return;

                double close = Close[0];
                // With OnEachTick, Volume[0] holds the bar's volume so far, not the size of the
                // last trade.
                long vol = (long)Volume[0];

                // The quote is copied to locals once, so the whole classification below uses one
                // bid and ask pair even if OnMarketData updates the fields meanwhile.
                double ask = mdAsk, bid = mdBid;
                lock (fpLock)
                {
                    FpBar b;
                    // Only the first tick seen for a bar creates its entry.
                    if (!fp.TryGetValue(CurrentBar, out b))
                    {
                        b = new FpBar();
                        fp[CurrentBar] = b;
                        // A session's first bar is where the session cumulative delta restarts.
                        if (Bars.IsFirstBarOfSession) sessStarts.Add(CurrentBar);
                        // A bar first seen live after its first tick (no tick replay) already holds
                        // volume from before: that volume is its baseline, not one trade.
                        if (State == State.Realtime && !IsFirstTickOfBar) b.LastVolume = vol;
                        // HistoryBars: once replay has moved HistoryBars+1 bars past
                        // a bar, that bar will never be drawn again - drop its data
                        // and its colour overrides.
                        if (State == State.Historical && HistoryBars > 0)
                        {
                            // Example: with HistoryBars 30 at CurrentBar 100, bar 69 is dropped,
                            // leaving bars 70 to 100 (31 footprints).
                            int old = CurrentBar - HistoryBars - 1;
                            FpBar oldBar;
                            if (fp.TryGetValue(old, out oldBar))
                            {
                                // The net delta of the dropped bar is kept so Draw can still add
                                // it into the session cumulative delta.
                                trimDelta[old] = oldBar.Ask - oldBar.Bid;
                                fp.Remove(old);
                            }
                            if (HideNativeBars && CurrentBar > HistoryBars)
                            {
                                // barsAgo HistoryBars + 1 is the bar just dropped. Setting null
                                // removes its transparent override, so trimmed history is drawn as
                                // ordinary candles. The CurrentBar > HistoryBars check keeps the
                                // index in range.
                                BarBrushes[HistoryBars + 1] = null;
                                CandleOutlineBrushes[HistoryBars + 1] = null;
                            }
                        }
                    }

                    // Example: Volume[0] went from 120 to 125, so this tick traded 5.
                    long delta = vol - b.LastVolume;   // per-tick volume
                    b.LastVolume = vol;
                    // No growth means no new trade. The baseline is already updated, so the next
                    // tick is measured from here.
                    if (delta <= 0) { return; }

                    // Trade classification: trade price vs current quote
                    // first, tick rule second.
                    int dir;
                    // Quote rule first: a print at or through the ask is a buy, and one at or
                    // through the bid is a sell. A zero quote (none received yet) skips to the
                    // tick rule: a price above the last one is a buy, below is a sell, and an
                    // unchanged price repeats the previous direction.
                    if (ask > 0 && close >= ask) dir = 1;
                    else if (bid > 0 && close <= bid) dir = -1;
                    else if (close > lastPrice) dir = 1;
                    else if (close < lastPrice) dir = -1;
                    else dir = lastDir;

                    // Updated before the size filter, so small prints still move the tick-rule
                    // reference.
                    lastPrice = close;
                    if (dir != 0) lastDir = dir;

                    // Min trade volume gate: ignore prints below the threshold.
                    if (delta < MinTradeVolume) return;

                    // Called inside the lock because Add mutates the FpBar that Draw copies.
                    Add(b, close, delta, dir);
                }
            }
            catch (Exception ex)
            {
                // errorLogged is shared with OnRender, so only the first error from either path is
                // printed.
                if (!errorLogged) Print("TapePrintLite: " + ex.Message + " (further errors suppressed)");
                errorLogged = true;
            }
        }
        #endregion
        #region market data

        /// <summary>
        /// Keeps the latest best bid and ask for the quote rule in OnBarUpdate.
        /// </summary>
        protected override void OnMarketData(MarketDataEventArgs e)
        {
            if (e.MarketDataType == MarketDataType.Bid) mdBid = e.Price;
            else if (e.MarketDataType == MarketDataType.Ask) mdAsk = e.Price;
            else if (e.MarketDataType == MarketDataType.Last)
            {
                // Last-trade events also carry the quote at that moment; only positive values
                // replace the stored ones.
                if (e.Bid > 0) mdBid = e.Bid;
                if (e.Ask > 0) mdAsk = e.Ask;
            }
        }

        /// <summary>
        /// Books one print. It finds or creates the row at the price's level and adds the size to
        /// the ask side when dir &gt;= 0 (so an undecided 0 counts as a buy), otherwise to the bid
        /// side. It then moves the running delta, its extremes, and the bar's price range.
        /// </summary>
        private void Add(FpBar b, double price, long vol, int dir)
        {
            int key = LevelOf(price);
            Row r;
            if (!b.Rows.TryGetValue(key, out r))
            {
                r = new Row();
                b.Rows[key] = r;
            }
            if (dir >= 0) { r.Ask += vol; b.Ask += vol; b.RunDelta += vol; }
            else { r.Bid += vol; b.Bid += vol; b.RunDelta -= vol; }
            b.MaxDelta = Math.Max(b.MaxDelta, b.RunDelta);
            b.MinDelta = Math.Min(b.MinDelta, b.RunDelta);
            b.High = Math.Max(b.High, price);
            b.Low = Math.Min(b.Low, price);
        }

        // One footprint "level" = TicksPerLevel ticks rounded down.
        private double LevelSize { get { return Math.Max(1, TicksPerLevel) * TickSize; } }
        /// <summary>
        /// Level key is the price in ticks, floor-divided by TicksPerLevel. With TickSize 0.25 and
        /// 4 ticks per level, 100.75 is tick 403 and level 100, which covers 100.00 to 100.75.
        /// Floor keeps negative tick counts on the correct level, and Math.Max stops a setting of 0
        /// from dividing by zero.
        /// </summary>
        private int LevelOf(double price)
        {
            // Rounding to whole ticks first absorbs floating-point noise in price / TickSize
            // before the level division.
            long t = (long)Math.Round(price / TickSize);
            long n = Math.Max(1, TicksPerLevel);
            // floor division
            return (int)Math.Floor((double)t / n);
        }
        /// <summary>
        /// Lowest price in a level: level 100 at 4 ticks of 0.25 starts at 100.00.
        /// </summary>
        private double LevelLow(int key) { return key * Math.Max(1, TicksPerLevel) * TickSize; }
        /// <summary>
        /// Centre between a level's lowest and highest tick: 100.00 + 3 × 0.25 / 2 = 100.375. Rows
        /// are drawn around this price's y.
        /// </summary>
        private double LevelMid(int key) { return LevelLow(key) + (Math.Max(1, TicksPerLevel) - 1) * TickSize / 2.0; }
        #endregion

        #region per-bar maths

        /// <summary>
        /// Checks the volume limits on both sides first, then the ratio. In Percentage mode
        /// ImbalanceRatio is a fraction: 60 against 40 gives (60 - 40) / 100 = 0.2.
        /// </summary>
        private bool IsImbalance(long strong, long weak)
        {
            if (strong < HighSideMinVolume) return false;
            if (weak < LowSideMinVolume) return false;
            // A value of 0 disables the cap on the weak side.
            if (LowSideMaxVolume > 0 && weak > LowSideMaxVolume) return false;
            if (RatioMode == TapePrintLiteRatioMode.Multiplier)
            {
                // Example: 60 against 40 with ratio 1.5 passes, because 60 >= 60. An empty weak
                // side counts as an imbalance whenever the strong side is positive.
                return weak > 0 ? strong >= ImbalanceRatio * weak : strong > 0;
            }
            // percentage: (strong - weak) / (strong + weak) >= ratio
            return (double)(strong - weak) / Math.Max(1, strong + weak) >= ImbalanceRatio;
        }

        /// <summary>
        /// Builds the BarInfo for one bar: POC, value area, single imbalances and stacks. It needs
        /// at least one row, and Draw only passes bars that have rows.
        /// </summary>
        private BarInfo Analyze(FpBar b, int closeKey)
        {
            var info = new BarInfo { ByRow = new Dictionary<int, Row>() };
            // ByRow is a hash copy of the sorted rows, used for direct neighbour lookups by level
            // key.
            foreach (var kv in b.Rows) info.ByRow[kv.Key] = kv.Value;
            info.Keys = b.Rows.Keys.ToArray();
            int n = info.Keys.Length;

            long totalVol = 0;
            int pocIdx = 0;
            // The POC test uses a strict >, so on equal totals the lowest level wins, because keys
            // run upwards.
            for (int i = 0; i < n; i++)
            {
                var row = info.ByRow[info.Keys[i]];
                info.MaxCell = Math.Max(info.MaxCell, Math.Max(row.Bid, row.Ask));
                long t = row.Bid + row.Ask;
                totalVol += t;
                if (t > info.MaxTot) { info.MaxTot = t; pocIdx = i; }
            }
            info.PocRow = info.Keys[pocIdx];

            // Value Area: grow from the POC row outwards, adding whichever
            // neighbour row has more volume, until >= ValueAreaPct of volume.
            int lo = pocIdx, hi = pocIdx;
            // Every row holds at least one traded unit, so MaxTot equals the POC row's total and
            // the area starts with that row already counted.
            long captured = info.MaxTot;
            // Example: totals 10, 40, 100, 30, 20 make 200, so the target is 136.4. From the 100
            // row, below is 40 and above is 30, so the area grows down to 140 and stops. Ties go
            // upward, and a side with no more rows reports -1 and never wins.
            while (captured < ValueAreaPct * totalVol && (lo > 0 || hi < n - 1))
            {
                long below = lo > 0 ? Tot(info, info.Keys[lo - 1]) : -1;
                long above = hi < n - 1 ? Tot(info, info.Keys[hi + 1]) : -1;
                if (above >= below) { hi++; captured += above; }
                else { lo--; captured += below; }
            }
            info.VaLow = info.Keys[lo];
            info.VaHigh = info.Keys[hi];

            // Imbalances.
            foreach (int key in info.Keys)
            {
                var row = info.ByRow[key];
                long bidBelow, askAbove;
                // Diagonal pairs the ask at a level with the bid one level below, and the bid with
                // the ask one level above. A neighbouring level with no row counts as 0.
                if (ImbalanceMode == TapePrintLiteImbalanceMode.Diagonal)
                {
                    Row adj;
                    bidBelow = info.ByRow.TryGetValue(key - 1, out adj) ? adj.Bid : 0;
                    askAbove = info.ByRow.TryGetValue(key + 1, out adj) ? adj.Ask : 0;
                }
                else { bidBelow = row.Bid; askAbove = row.Ask; }

                // A buy imbalance is buyers at this level against sellers on the compared level;
                // the sell test mirrors it.
                if (IsImbalance(row.Ask, bidBelow)) info.BuyImb.Add(key);
                if (IsImbalance(row.Bid, askAbove)) info.SellImb.Add(key);
            }

            // Stacks are searched separately for each side over the same ascending keys.
            FindStacks(info.Keys, info.BuyImb, info.BuyStacks);
            FindStacks(info.Keys, info.SellImb, info.SellStacks);

            return info;
        }

        private static long Tot(BarInfo info, int key)
        {
            var row = info.ByRow[key];
            return row.Bid + row.Ask;
        }

        // Stack = at least StackNumber imbalance rows in a run of consecutive
        // rows (a one-level gap allowed if StackAllowGap).
        private void FindStacks(int[] keys, HashSet<int> imb, List<int[]> stacks)
        {
            // start and end are the level keys of the current run, and run counts its imbalanced
            // rows.
            int start = 0, end = 0, run = 0;
            foreach (int key in keys)
            {
                // Rows that are not imbalanced are skipped without resetting the run; only the
                // distance between imbalanced keys decides whether it continues.
                if (imb.Contains(key))
                {
                    // Example with keys 10, 11 and 13 imbalanced: with the gap allowed, one run
                    // covers 10 to 13 with a count of 3. Without it, 10 to 11 closes as a stack of
                    // 2 and 13 starts a new run.
                    if (run > 0 && (key - end == 1 || (StackAllowGap && key - end == 2)))
                    {
                        run++;
                        end = key;
                        continue;
                    }
                    // A run that ends is added only if it reached StackNumber.
                    if (run >= StackNumber) stacks.Add(new[] { start, end });
                    start = end = key;
                    run = 1;
                }
            }
            // Flushes the run still open after the last key.
            if (run >= StackNumber) stacks.Add(new[] { start, end });
        }

        /// <summary>
        /// Creates a new centred, non-wrapping Consolas text format. The caller owns it, and
        /// Dx.Dispose releases it.
        /// </summary>
        private TextFormat Font(float size, bool bold)
        {
            return new TextFormat(Globals.DirectWriteFactory, "Consolas",
                bold ? FontWeight.Bold : FontWeight.Normal, FontStyle.Normal, size)
            { TextAlignment = TextAlignment.Center, ParagraphAlignment = ParagraphAlignment.Center, WordWrapping = WordWrapping.NoWrap };
        }
        #endregion
        #region rendering

        /// <summary>
        /// Per frame, builds Direct2D resources sized from the current zoom, chooses the layout and
        /// hands off to Draw. Afterwards it always disposes the resources and restores the
        /// antialias mode.
        /// </summary>
        protected override void OnRender(ChartControl chartControl, ChartScale chartScale)
        {
            base.OnRender(chartControl, chartScale);
            // Hit-test passes draw nothing.
            if (ChartBars == null || RenderTarget == null || IsInHitTest) return;

            AntialiasMode oldAa = RenderTarget.AntialiasMode;
            Dx dx = null;
            try
            {
                // Aliased mode applies only while this indicator draws; the previous mode is put
                // back in finally.
                RenderTarget.AntialiasMode = AntialiasMode.Aliased;
                // Pixel height of one level, at least 1 so that very small levels still get a row.
                float rowH = Math.Max(1f, chartScale.GetPixelsForDistance(LevelSize));
                float barDist = chartControl.Properties.BarDistance;
                ComputeLayout(barDist);
                // The cell font is capped by column width: 36 px allows about 15.7 px. Example:
                // rowH 14 and MaxFontSize 11 give min(11, 10.92, 15.7) = 10.92. With auto-fit off,
                // the cap of 100 limits nothing in practice.
                float fitW = AutoFit ? lyColW / 2.3f : 100f;
                float fontPx = (float)Math.Min(Math.Min(MaxFontSize, rowH * 0.78), fitW);
                // Stat lines shrink with the bar spacing when auto-fit is on.
                float eff = AutoFit ? Math.Max(7f, Math.Min(StatsFontSize, (barDist - 6f) / 4.2f)) : StatsFontSize;
                // With auto-fit, Bar distance 60 gives (60 - 6) / 4.2 = 12.9, so a stat font
                // setting of 11 stands, and the font never drops below 7. The cumulative line must
                // also fit cumChars characters at about 0.62 em each: at Bar distance 60 and 9
                // characters that is 10.0.
                float cumPx = AutoFit && StatsCumDelta
                    ? Math.Max(6f, Math.Min(eff, (barDist - 4f) / (cumChars * 0.62f)))
                    : eff;

                // A separate cumulative font is created only when it is more than 0.25 px smaller
                // than the stat font; otherwise StatCum stays null and Draw falls back to Stat.
                // Cell fonts never go below 5 px.
                dx = new Dx
                {
                    StatCum = cumPx < eff - 0.25f ? Font(cumPx, true) : null,
                    Cell = Font(Math.Max(5f, fontPx), false),
                    CellBold = Font(Math.Max(5f, fontPx), true),
                    Stat = Font(eff, true),
                    Dash = new StrokeStyle(Globals.D2DFactory, new StrokeStyleProperties { DashStyle = DashStyle.Dash }),
                    DashDot = new StrokeStyle(Globals.D2DFactory, new StrokeStyleProperties { DashStyle = DashStyle.DashDotDot })
                };
                // Each name maps one user-chosen WPF brush. It is converted into a Direct2D brush
                // for this render target and disposed together with dx.
                var brushes = new Dictionary<string, Brush>
                {
                    { "text", TextBrush }, { "cell", CellBrush }, { "hv", HighVolumeBrush },
                    { "aimb", AskImbalanceBrush }, { "bimb", BidImbalanceBrush }, { "sask", StackAskBrush }, { "sbid", StackBidBrush },
                    { "prof", ProfileBrush }, { "poc", PocBrush }, { "va", ValueAreaBrush }, { "up", UpBarBrush }, { "down", DownBarBrush },
                    { "stA", StatAskBrush }, { "stB", StatBidBrush }, { "stN", StatNeutralBrush }, { "cp", CurrentPriceBrush },
                    { "wtext", Brushes.Black }
                };
                foreach (var kv in brushes) dx.B[kv.Key] = kv.Value.ToDxBrush(RenderTarget);

                // Cell numbers need both a large enough font and room in the layout.
                Draw(chartControl, chartScale, dx, rowH, fontPx >= MinFontSize && lyNumbers);
            }
            catch (Exception ex)
            {
                if (!errorLogged) Print("TapePrintLite render: " + ex.Message + " (further errors suppressed)");
                errorLogged = true;
            }
            finally
            {
                if (dx != null) dx.Dispose();
                RenderTarget.AntialiasMode = oldAa;
            }
        }

        /// <summary>
        /// Opacity is set on the shared brush before every fill and clamped to 0..1, so callers may
        /// pass values such as HighVolumeOpacity + 0.3.
        /// </summary>
        private void Fill(SharpDX.RectangleF r, Dx dx, string brush, double opacity)
        {
            DxBrush b = dx.B[brush];
            b.Opacity = (float)Math.Max(0, Math.Min(1, opacity));
            RenderTarget.FillRectangle(r, b);
        }
        /// <summary>
        /// Text and Outline reset the brush to full opacity, because an earlier Fill may have left
        /// it lower.
        /// </summary>
        private void Text(string s, TextFormat f, SharpDX.RectangleF r, Dx dx, string brush)
        {
            DxBrush b = dx.B[brush]; b.Opacity = 1f;
            RenderTarget.DrawText(s, f, r, b);
        }
        private void Outline(SharpDX.RectangleF r, Dx dx, string brush, StrokeStyle style, float width)
        {
            DxBrush b = dx.B[brush]; b.Opacity = 1f;
            if (style != null) RenderTarget.DrawRectangle(r, b, width, style); else RenderTarget.DrawRectangle(r, b, width);
        }

        // Decides which footprint elements fit the current Bar distance:
        // drop the volume profile first, then narrow the columns, then degrade.
        private void ComputeLayout(float barDist)
        {
            // Everything is reset to the configured sizes every frame, so widening the bars again
            // brings every element back.
            lyBodyW = 4; lyColW = ColumnWidth; lyProf = ShowProfile; lyProfW = ProfileWidth;
            lyNumbers = true; lyThin = false;
            lyStatsMode = 2;
            if (!AutoFit) return;

            // 6 px is kept free between neighbouring bars, and at least 2 px of room is assumed.
            float fitW = Math.Max(2, barDist - 6);
            float fullW = 2 * lyColW + lyBodyW + (lyProf ? lyProfW + 7 : 0);
            // Example with the defaults at Bar distance 80: fitW is 74 and the full width of 111
            // is too wide, so the profile is dropped (76 px). That is still too wide, so each
            // column becomes (74 - 4) / 2 = 35 px and numbers stay on.
            if (fullW > fitW && lyProf)
            {
                lyProf = false;   // 1) drop the POC + volume profile first
                fullW = 2 * lyColW + lyBodyW;
            }
            if (fullW > fitW)
            {
                lyColW = Math.Max(1, (fitW - lyBodyW) / 2);   // 2) shrink both columns evenly
            }
            // At Bar distance 30, fitW 24 gives 10 px columns, which turns numbers off, and
            // statistics are off as well.
            lyNumbers = lyColW >= 20;   // 3) cell numbers off when there is no room
            lyThin = lyColW < 3;        // below a digit, only the candle is drawn
            // Thin mode starts below fitW 10. The body is then 60% of fitW, clamped to 2..8 px.
            if (lyThin)
            {
                // The candle body takes a share of the bar spacing.
                lyBodyW = Math.Max(2, Math.Min(8, fitW * 0.6f));
            }
            // 4) bar statistics by the room available
            lyStatsMode = fitW >= 46 ? 2 : fitW >= 30 ? 1 : 0;
        }

        /// <summary>
        /// Paints every visible bar that has a footprint, then the current-price line. It works on
        /// copies taken under fpLock, so OnBarUpdate waits only while the copying runs.
        /// </summary>
        private void Draw(ChartControl cc, ChartScale cs, Dx dx, float rowH, bool numbers)
        {
            // FromIndex can be negative before any data has loaded, so it is clamped to 0.
            int first = Math.Max(ChartBars.FromIndex, 0);
            int last = ChartBars.ToIndex;
            float barDist = cc.Properties.BarDistance;
            float colW = lyColW;

            float bodyW = lyBodyW;
            // Only the BidAsk style uses two columns; Delta and Volume share one cell per row.
            bool twoCols = Style == TapePrintLiteStyle.BidAsk;

            // Snapshot per visible bar (lock for the whole visible range).
            var snap = new Dictionary<int, FpBar>();
            // HistoryBars: running cumulative-delta chain over dropped bars.
            var cumByBar = (ShowBarStatistics && StatsCumDelta && State != State.Historical)
                ? new Dictionary<int, long>() : null;
            lock (fpLock)
            {
                // Copies only bars with at least one row, which is what Analyze requires.
                for (int i = Math.Max(0, first - 1); i <= last; i++)
                {
                    FpBar b;
                    if (fp.TryGetValue(i, out b) && b.Rows.Count > 0) snap[i] = b.Copy();
                }
                // Computed only in realtime. During history replay cumByBar is null and no
                // cumulative line is shown.
                if (cumByBar != null)
                {
                    // The sum must start at the session's first bar even when it is off screen, so
                    // this walks back to the nearest recorded session start, or to bar 0.
                    int start = Math.Max(0, first - 1);
                    while (start > 0 && !sessStarts.Contains(start)) start--;
                    long cum = 0;
                    int width = 0;
                    for (int i = start; i <= last; i++)
                    {
                        if (i != start && sessStarts.Contains(i)) cum = 0;   // day-open reset
                        FpBar b;
                        // A bar still in fp adds its own delta, a bar trimmed during replay adds
                        // the delta saved in trimDelta, and a bar in neither adds nothing.
                        if (fp.TryGetValue(i, out b)) cum += b.Ask - b.Bid;
                        else
                        {
                            long td;
                            if (trimDelta.TryGetValue(i, out td)) cum += td;
                        }
                        if (i >= first)
                        {
                            cumByBar[i] = cum;
                            // Example: a total of -12,345 formats as 7 characters, so the line
                            // needs 11.
                            int w = 4 + cum.ToString("N0").Length;   // "Cum " + sign + digits
                            if (w > width) width = w;
                        }
                    }
                    // Never below 5; OnRender uses the value on the next frame.
                    cumChars = Math.Max(5, width);
                }
            }

            for (int bi = first; bi <= last; bi++)
            {
                FpBar b;
                if (!snap.TryGetValue(bi, out b)) continue;     // no footprint for this bar
                float x = cc.GetXByBarIndex(ChartBars, bi);
                double barOpen = Bars.GetOpen(bi);
                double barClose = Bars.GetClose(bi);
                double barHigh = Bars.GetHigh(bi);
                double barLow = Bars.GetLow(bi);

                // The analysis is redone from the snapshot for every visible bar on every frame.
                var info = Analyze(b, LevelOf(barClose));
                // In thin mode only the candle is drawn.
                if (!lyThin) DrawFootprint(cs, dx, info, b, x, colW, bodyW, rowH, numbers, twoCols, lyProf);

                // Candle over the footprint.
                string col = barClose >= barOpen ? "up" : "down";
                // The candle comes from the bar series' own OHLC, not from the footprint: a wick
                // line at the bar centre and a body at least 1 px tall, both drawn over the cells.
                dx.B[col].Opacity = 1f;
                RenderTarget.DrawLine(new SharpDX.Vector2(x, cs.GetYByValue(barHigh)),
                    new SharpDX.Vector2(x, cs.GetYByValue(barLow)), dx.B[col], 1f);
                float yO = cs.GetYByValue(barOpen), yC = cs.GetYByValue(barClose);
                Fill(new SharpDX.RectangleF(x - bodyW / 2, Math.Min(yO, yC), bodyW, Math.Max(1, Math.Abs(yO - yC))), dx, col, 1.0);

                // Bar statistics - one line per stat, above or below the bar.
                if (ShowBarStatistics && lyStatsMode > 0)
                {
                    long barDelta = b.Ask - b.Bid;
                    long barVol = b.Ask + b.Bid;
                    // Each line is a text paired with a brush name; the sign picks the positive,
                    // negative or neutral colour.
                    var lines = new List<KeyValuePair<string, string>>();
                    if (StatsDelta)
                        lines.Add(new KeyValuePair<string, string>(barDelta.ToString("N0"), barDelta > 0 ? "stA" : barDelta < 0 ? "stB" : "stN"));
                    // Mode 1 keeps only the delta line and mode 2 adds the rest. Example: a delta
                    // of 30 on a volume of 200 shows 15%.
                    if (StatsDeltaPct && barVol > 0 && lyStatsMode == 2)
                        lines.Add(new KeyValuePair<string, string>(string.Format("{0:0}%", 100.0 * barDelta / barVol), barDelta >= 0 ? "stA" : "stB"));
                    if (StatsMinMaxDelta && lyStatsMode == 2)
                        lines.Add(new KeyValuePair<string, string>(string.Format("{0:N0}/{1:N0}", b.MinDelta, b.MaxDelta), "stN"));
                    long cumDelta;
                    // The cumulative line appears only for bars that received a total in the pass
                    // above.
                    if (cumByBar != null && StatsCumDelta && lyStatsMode == 2 && cumByBar.TryGetValue(bi, out cumDelta))
                        lines.Add(new KeyValuePair<string, string>("Cum " + cumDelta.ToString("N0"), cumDelta > 0 ? "stA" : cumDelta < 0 ? "stB" : "stN"));
                    if (StatsVolume && lyStatsMode == 2)
                        lines.Add(new KeyValuePair<string, string>(barVol.ToString("N0"), "stN"));

                    // Line height follows StatsFontSize rather than the auto-fit font, so shrunken
                    // text keeps the configured spacing.
                    float lineH = StatsFontSize + 3;
                    // Above the bar, the block ends half a row plus 2 px over the bar's high;
                    // below it, the block starts the same distance under the low.
                    float top = StatsLocation == TapePrintLiteStatsLocation.AboveBar
                        ? cs.GetYByValue(barHigh) - rowH / 2 - 2 - lines.Count * lineH
                        : cs.GetYByValue(barLow) + rowH / 2 + 2;
                    for (int li = 0; li < lines.Count; li++)
                    {
                        // The Cum line, recognised by its prefix, is the only one that uses the
                        // narrower cumulative font.
                        TextFormat tf = dx.StatCum != null && lines[li].Key.StartsWith("Cum ") ? dx.StatCum : dx.Stat;
                        // The text box is centred on x and is at least four columns or one bar
                        // spacing wide; the format centres each line inside it.
                        Text(lines[li].Key, tf, new SharpDX.RectangleF(x - Math.Max(colW * 2, barDist / 2), top + li * lineH, Math.Max(colW * 4, barDist), lineH), dx, lines[li].Value);
                    }
                }
            }

            // Current-price line.
            if (HighlightCurrentPrice && Bars.Count > 0)
            {
                // The close of the last bar is the latest traded price. The dashed line spans the
                // whole panel at 70% opacity.
                double cp = Bars.GetClose(Bars.Count - 1);
                float yCp = cs.GetYByValue(cp);
                dx.B["cp"].Opacity = 0.7f;
                RenderTarget.DrawLine(new SharpDX.Vector2(ChartPanel.X, yCp), new SharpDX.Vector2(ChartPanel.X + ChartPanel.W, yCp), dx.B["cp"], 1f, dx.Dash);
            }

            // No visible bar had a footprint. Without Tick Replay, history cannot be rebuilt, so
            // the hint says which case applies.
            if (snap.Count == 0)
            {
                Text(Bars.IsTickReplay ? "TapePrintLite: waiting for trades..." : "TapePrintLite: enable Tick Replay on the Data Series to see history",
                    dx.Stat, new SharpDX.RectangleF(ChartPanel.X + 10, ChartPanel.Y + 30, 700, 20), dx, "text");
            }
        }

        // Footprint at a bar. twoCols = true (BidAsk): bid column | ask column.
        private void DrawFootprint(ChartScale cs, Dx dx, BarInfo info, FpBar b, float x, float colW, float bodyW, float rowH, bool numbers, bool twoCols, bool withProfile)
        {
            // The columns sit either side of the candle body: bid on the left, ask on the right,
            // and the profile 3 px beyond the ask column. Single-cell styles span from bidLeft
            // across both columns and the body.
            float bidLeft = x - bodyW / 2 - colW;       // bid column left edge
            float askLeft = x + bodyW / 2;              // ask column left edge
            float profLeft = askLeft + colW + 3;        // volume profile column

            int n = info.Keys.Length;
            for (int i = 0; i < n; i++)
            {
                int key = info.Keys[i];
                var row = info.ByRow[key];
                // Each row is centred on its level's middle price and is rowH - 1 tall, which
                // leaves a 1 px gap between rows.
                float yMid = cs.GetYByValue(LevelMid(key));
                float yTop = yMid - rowH / 2;

                var bidRect = new SharpDX.RectangleF(bidLeft, yTop, colW, rowH - 1);
                var askRect = new SharpDX.RectangleF(askLeft, yTop, colW, rowH - 1);
                var whole = new SharpDX.RectangleF(bidLeft, yTop, 2 * colW + bodyW, rowH - 1);

                // Every cell in the POC row gets the high-volume brush.
                bool isHighVol = key == info.PocRow;      // same row as POC

                // The value-area band sits behind the profile, from VaLow to VaHigh inclusive.
                if (withProfile && lyProf && key >= info.VaLow && key <= info.VaHigh)
                    Fill(new SharpDX.RectangleF(profLeft, yTop, lyProfW, rowH), dx, "va", ValueAreaOpacity);

                if (twoCols)
                {
                    // Cells outside the POC row are shaded by their own side's volume against the
                    // bar's largest single cell.
                    Fill(bidRect, dx, isHighVol ? "hv" : "cell", isHighVol ? HighVolumeOpacity + 0.3 : Shade(row.Bid, info.MaxCell));
                    Fill(askRect, dx, isHighVol ? "hv" : "cell", isHighVol ? HighVolumeOpacity + 0.3 : Shade(row.Ask, info.MaxCell));

                    if (numbers)
                    {
                        // A sell imbalance shows in the bid column and a buy imbalance in the ask
                        // column, as bold coloured numbers.
                        bool bImb = ShowSingleImbalances && info.SellImb.Contains(key);   // bid side imbalanced
                        bool aImb = ShowSingleImbalances && info.BuyImb.Contains(key);
                        Text(row.Bid.ToString(), bImb ? dx.CellBold : dx.Cell, bidRect, dx, bImb ? "bimb" : "text");
                        Text(row.Ask.ToString(), aImb ? dx.CellBold : dx.Cell, askRect, dx, aImb ? "aimb" : "text");
                    }
                    else
                    {
                        // Without numbers, imbalances are shown as solid colour blocks instead.
                        if (ShowSingleImbalances && info.SellImb.Contains(key)) Fill(bidRect, dx, "bimb", 0.85);
                        if (ShowSingleImbalances && info.BuyImb.Contains(key)) Fill(askRect, dx, "aimb", 0.85);
                    }
                }
                else
                {
                    // Delta / Volume: single centred cell.
                    long val = Style == TapePrintLiteStyle.Delta ? (row.Ask - row.Bid) : (row.Ask + row.Bid);
                    // Shading compares the absolute value with MaxTot, the largest row total, so a
                    // delta reaches full shade only when one of the largest rows traded entirely
                    // on one side.
                    Fill(whole, dx, isHighVol ? "hv" : "cell", isHighVol ? HighVolumeOpacity + 0.3 : Shade(Math.Abs(val), info.MaxTot));
                    // Delta values take the imbalance colours by sign; volume values use the plain
                    // text colour.
                    if (numbers) Text(val.ToString(), dx.Cell, whole, dx, Style == TapePrintLiteStyle.Delta ? (val >= 0 ? "aimb" : "bimb") : "text");
                }

                // Volume profile bar for this row.
                if (withProfile && lyProf)
                {
                    double barVol = (row.Bid + row.Ask);
                    // The width is proportional to the row total: a row with half the POC's volume
                    // gets half of lyProfW, and never less than 1 px.
                    float w = (float)(lyProfW * barVol / info.MaxTot);
                    var pr = new SharpDX.RectangleF(profLeft, yTop + 1, Math.Max(1, w), rowH - 2);
                    bool isPoc = key == info.PocRow;
                    Fill(pr, dx, isPoc ? "poc" : "prof", isPoc ? 1.0 : 0.75);
                    if (isPoc)
                    {
                        // A dashed outline across the full profile width marks the POC.
                        Outline(new SharpDX.RectangleF(profLeft, yTop, lyProfW, rowH - 1), dx, "poc", dx.Dash, 1.5f);
                    }
                }
            }

            // Stacked (within-bar) imbalance outlines: buy stacks on the ask
            // column, sell stacks on the bid column.
            Func<int, float> rowTop = key => cs.GetYByValue(LevelMid(key)) - rowH / 2;
            // st[0] is the lowest level and st[1] the highest. `rowTop` returns a row's top edge,
            // and a higher price has a smaller y, so the box runs from the top of st[1] to the
            // bottom of st[0].
            if (ShowStackedImbalances)
            {
                // Stacks are outlined in every style, at the positions of the ask and bid columns.
                foreach (var st in info.BuyStacks)
                    Outline(new SharpDX.RectangleF(askLeft - 1, rowTop(st[1]) - 1, colW + 2, rowTop(st[0]) - rowTop(st[1]) + rowH + 1), dx, "sask", dx.Dash, 2f);
                foreach (var st in info.SellStacks)
                    Outline(new SharpDX.RectangleF(bidLeft - 1, rowTop(st[1]) - 1, colW + 2, rowTop(st[0]) - rowTop(st[1]) + rowH + 1), dx, "sbid", dx.Dash, 2f);
            }
        }

        /// <summary>
        /// Maps a volume to an opacity. With the gradient it runs from 15% of CellOpacity at zero
        /// up to all of it at max. Example: CellOpacity 0.8 and 50 of 100 give 0.8 × 0.575 = 0.46.
        /// </summary>
        private double Shade(long v, long max)
        {
            // Gradient off: plain flat shading.
            if (!Gradient) return CellOpacity * 0.6;
            return CellOpacity * (0.15 + 0.85 * v / Math.Max(1, max));
        }
        #endregion
        #region properties

        // 0 GET PRO
        [Display(Name = "Show Get-Pro button", Description = "Show the small 'Get TapePrint Pro' button on the chart.", Order = 1, GroupName = BuyGroup)]
        public bool ShowProButton { get; set; }

        /// <summary>
        /// The setter does nothing and XmlIgnore keeps this out of saved workspaces, so the value
        /// is recomputed from the cache whenever it is shown.
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Machine ID", Description = "An anonymous code derived from this PC (a one-way hash; it cannot be turned back into any PC details). It is only sent to us if you click Buy, and only used to make your key for this PC. (Also printed in the NinjaScript Output window.)", Order = 2, GroupName = BuyGroup)]
        public string MachineId { get { return GetMachineId(); } set { } }

        /// <summary>
        /// The same link that the chart button opens.
        /// </summary>
        [XmlIgnore]
        [Display(Name = "Buy link", Description = "Copy this link into your browser to buy a Pro key. It contains your Machine ID, an anonymous code derived from this PC that is only used to make your key. Nothing is sent unless you open the link. (There is also a Buy button on the chart while unlicensed.)", Order = 3, GroupName = BuyGroup)]
        public string BuyLink { get { return BuyLinkFor(); } set { } }

        // Ticking it opens the purchase page; it never stays ticked.
        [XmlIgnore]
        [Display(Name = "Open purchase page", Description = "Tick to open the Pro purchase page in your browser. Your Machine ID (an anonymous code derived from this PC) is sent to us in the link only when you do this, and is only used to make your key.", Order = 4, GroupName = BuyGroup)]
        public bool OpenPurchasePage
        {
            // Always reads false, so the box is unticked again after use.
            get { return false; }
            // Ticking the box in the property grid runs OpenBuyPage.
            set { if (value) { OpenBuyPage(); } }
        }

        // 1 FOOTPRINT
        [Display(Name = "Style", Description = "BidAsk = sells | buys; Delta = buys - sells; Volume = total.", Order = 1, GroupName = "1. Footprint")]
        public TapePrintLiteStyle Style { get; set; }

        /// <summary>
        /// When off, every cell outside the POC row uses 60% of CellOpacity regardless of its
        /// volume.
        /// </summary>
        [Display(Name = "Gradient", Order = 2, GroupName = "1. Footprint")]
        public bool Gradient { get; set; }

        [Range(0.0, 1.0)]
        [Display(Name = "Cell Opacity", Order = 3, GroupName = "1. Footprint")]
        public double CellOpacity { get; set; }

        [Range(0.0, 1.0)]
        [Display(Name = "High Volume Highlight Opacity", Order = 4, GroupName = "1. Footprint")]
        public double HighVolumeOpacity { get; set; }

        /// <summary>
        /// Starting column width; auto-fit can narrow it for a frame but never widens it.
        /// </summary>
        [Range(10, 300)]
        [Display(Name = "Column Width (px)", Order = 5, GroupName = "1. Footprint")]
        public int ColumnWidth { get; set; }

        /// <summary>
        /// Applied once, on entering Realtime.
        /// </summary>
        [Display(Name = "Auto Bar Spacing", Description = "When the history has loaded, widens the chart's Bar distance if it is too narrow to show the whole footprint (it never makes it narrower). Off = leave your Bar distance alone.", Order = 12, GroupName = "1. Footprint")]
        public bool AutoBarSpacing { get; set; }

        [Display(Name = "Auto-fit to bar spacing", Description = "Keeps the footprint readable at any zoom. When the bars are closer together than the footprint is wide, the volume profile is dropped first, then the columns are narrowed; cell numbers, bar statistics and long whale labels are hidden when there is no room. Off = always draw at the configured widths (best with a wide Bar distance, about 135).", Order = 11, GroupName = "1. Footprint")]
        public bool AutoFit { get; set; }

        /// <summary>
        /// Upper bound only; the cell font also shrinks with row height and column width.
        /// </summary>
        [Range(5, 40)]
        [Display(Name = "Max Font Size", Order = 6, GroupName = "1. Footprint")]
        public int MaxFontSize { get; set; }

        /// <summary>
        /// If the fitted cell font falls below this size, cell numbers are hidden.
        /// </summary>
        [Range(4, 40)]
        [Display(Name = "Min Font Size (smaller = no numbers)", Order = 7, GroupName = "1. Footprint")]
        public int MinFontSize { get; set; }

        /// <summary>
        /// Bars are hidden as they form, and bars trimmed by HistoryBars get their colours back.
        /// </summary>
        [Display(Name = "Hide Chart's Own Bars", Order = 8, GroupName = "1. Footprint")]
        public bool HideNativeBars { get; set; }

        // 2 BAR STATISTICS
        [Display(Name = "Show", Order = 1, GroupName = "2. Bar Statistics")]
        public bool ShowBarStatistics { get; set; }

        [Display(Name = "Location", Order = 2, GroupName = "2. Bar Statistics")]
        public TapePrintLiteStatsLocation StatsLocation { get; set; }

        [Display(Name = "Volume", Order = 3, GroupName = "2. Bar Statistics")]
        public bool StatsVolume { get; set; }

        [Display(Name = "Delta", Order = 4, GroupName = "2. Bar Statistics")]
        public bool StatsDelta { get; set; }

        [Display(Name = "Delta %", Order = 5, GroupName = "2. Bar Statistics")]
        public bool StatsDeltaPct { get; set; }

        [Display(Name = "Min / Max Delta", Order = 6, GroupName = "2. Bar Statistics")]
        public bool StatsMinMaxDelta { get; set; }

        /// <summary>
        /// Shown only in realtime, and only when the statistics have full room.
        /// </summary>
        [Display(Name = "Session Cumulative Delta", Description = "Adds a line with the running total of bar delta (buys minus sells) since the start of the trading day. Off by default. Needs Tick Replay with history from the session start; bars with no data count as zero.", Order = 7, GroupName = "2. Bar Statistics")]
        public bool StatsCumDelta { get; set; }

        /// <summary>
        /// Also sets the height of each statistics line.
        /// </summary>
        [Range(6, 40)]
        [Display(Name = "Font Size", Order = 8, GroupName = "2. Bar Statistics")]
        public int StatsFontSize { get; set; }

        // 3 VOLUME PROFILE
        [Display(Name = "Show", Order = 1, GroupName = "3. Volume Profile")]
        public bool ShowProfile { get; set; }

        /// <summary>
        /// Width of the profile column; auto-fit drops the profile before it narrows the cells.
        /// </summary>
        [Range(5, 300)]
        [Display(Name = "Width (px)", Order = 2, GroupName = "3. Volume Profile")]
        public int ProfileWidth { get; set; }

        /// <summary>
        /// Fraction of the bar's volume that the value area must reach.
        /// </summary>
        [Range(0.1, 1.0)]
        [Display(Name = "Value Area %", Order = 3, GroupName = "3. Volume Profile")]
        public double ValueAreaPct { get; set; }

        [Range(0.0, 1.0)]
        [Display(Name = "Value Area Opacity", Order = 4, GroupName = "3. Volume Profile")]
        public double ValueAreaOpacity { get; set; }

        // 4 IMBALANCES
        [Display(Name = "Mode", Description = "Diagonal: ask(p) vs bid(p-1). Horizontal: same level.", Order = 1, GroupName = "4. Imbalances")]
        public TapePrintLiteImbalanceMode ImbalanceMode { get; set; }

        [Display(Name = "Ratio Calculation", Description = "Multiplier: strong >= Ratio x weak. Percentage: (strong-weak)/(strong+weak) >= Ratio (0-1).", Order = 2, GroupName = "4. Imbalances")]
        public TapePrintLiteRatioMode RatioMode { get; set; }

        /// <summary>
        /// In Multiplier mode this is a factor such as 1.5; in Percentage mode it is compared as a
        /// fraction from 0 to 1.
        /// </summary>
        [Range(0.0, 100.0)]
        [Display(Name = "Ratio", Order = 3, GroupName = "4. Imbalances")]
        public double ImbalanceRatio { get; set; }

        /// <summary>
        /// The strong side must reach this volume before a row can count as an imbalance.
        /// </summary>
        [Range(0, int.MaxValue)]
        [Display(Name = "High Side Minimum Volume", Order = 4, GroupName = "4. Imbalances")]
        public int HighSideMinVolume { get; set; }

        [Range(0, int.MaxValue)]
        [Display(Name = "Low Side Minimum Volume", Description = "0 allows imbalances against an empty level.", Order = 5, GroupName = "4. Imbalances")]
        public int LowSideMinVolume { get; set; }

        [Range(0, int.MaxValue)]
        [Display(Name = "Low Side Maximum Volume (0 = none)", Order = 6, GroupName = "4. Imbalances")]
        public int LowSideMaxVolume { get; set; }

        [Display(Name = "Show Single Imbalances", Order = 7, GroupName = "4. Imbalances")]
        public bool ShowSingleImbalances { get; set; }

        [Display(Name = "Show Stacked (within bar)", Order = 8, GroupName = "4. Imbalances")]
        public bool ShowStackedImbalances { get; set; }

        /// <summary>
        /// Compared with the count of imbalanced rows in a run, not counting any skipped gap level.
        /// </summary>
        [Range(1, 50)]
        [Display(Name = "Stacked: Number", Description = "Imbalance rows in a row that make a stack. 1 = every single imbalance row counts (very frequent).", Order = 9, GroupName = "4. Imbalances")]
        public int StackNumber { get; set; }

        [Display(Name = "Stacked: Allow One-Level Gap", Order = 10, GroupName = "4. Imbalances")]
        public bool StackAllowGap { get; set; }

        #endregion

        // 5 FILTERS
        [Range(1, int.MaxValue)]
        [Display(Name = "Min Trade Volume", Description = "Ignore trades smaller than this.", Order = 1, GroupName = "5. Filters")]
        public int MinTradeVolume { get; set; }

        /// <summary>
        /// Applied only during historical replay; bars created in realtime are never trimmed.
        /// </summary>
        [Range(0, 100000)]
        [Display(Name = "History Bars", Description = "How many of the latest bars keep a footprint while the chart loads (0 = keep all). Older bars are dropped as the history is replayed, which saves memory and drawing time. NinjaTrader still replays every tick of the loaded days, so also keep Days to load small. Changing it reloads the indicator. The session cumulative delta still counts the trimmed bars.", Order = 3, GroupName = "5. Filters")]
        public int HistoryBars { get; set; }

        /// <summary>
        /// LevelOf, LevelLow and LevelMid also guard against values below 1.
        /// </summary>
        [Range(1, 100)]
        [Display(Name = "Ticks Per Level", Description = "NQ / MNQ: 2-4.", Order = 2, GroupName = "5. Filters")]
        public int TicksPerLevel { get; set; }

        // 7 GENERAL
        [Display(Name = "Highlight Current Price", Order = 1, GroupName = "7. General")]
        public bool HighlightCurrentPrice { get; set; }

        #region colors
        // 9 COLORS

        [XmlIgnore]
        [Display(Name = "Text", Order = 1, GroupName = "9. Colors")]
        public Brush TextBrush { get; set; }
        /// <summary>
        /// String twin used for saving: the Brush property is XmlIgnore, so the workspace stores
        /// this text and rebuilds the brush from it on load, as every colour pair below does.
        /// </summary>
        [Browsable(false)]
        public string TextBrushS { get { return Serialize.BrushToString(TextBrush); } set { TextBrush = Serialize.StringToBrush(value); } }

        [XmlIgnore]
        [Display(Name = "Cell", Order = 2, GroupName = "9. Colors")]
        public Brush CellBrush { get; set; }
        [Browsable(false)]
        public string CellBrushS { get { return Serialize.BrushToString(CellBrush); } set { CellBrush = Serialize.StringToBrush(value); } }

        [XmlIgnore]
        [Display(Name = "High Volume Cells", Order = 3, GroupName = "9. Colors")]
        public Brush HighVolumeBrush { get; set; }
        [Browsable(false)]
        public string HighVolumeBrushS { get { return Serialize.BrushToString(HighVolumeBrush); } set { HighVolumeBrush = Serialize.StringToBrush(value); } }

        [XmlIgnore]
        [Display(Name = "Ask (buy) Imbalance", Order = 4, GroupName = "9. Colors")]
        public Brush AskImbalanceBrush { get; set; }
        [Browsable(false)]
        public string AskImbalanceBrushS { get { return Serialize.BrushToString(AskImbalanceBrush); } set { AskImbalanceBrush = Serialize.StringToBrush(value); } }

        [XmlIgnore]
        [Display(Name = "Bid (sell) Imbalance", Order = 5, GroupName = "9. Colors")]
        public Brush BidImbalanceBrush { get; set; }
        [Browsable(false)]
        public string BidImbalanceBrushS { get { return Serialize.BrushToString(BidImbalanceBrush); } set { BidImbalanceBrush = Serialize.StringToBrush(value); } }

        [XmlIgnore]
        [Display(Name = "Stacked Ask Outline", Order = 6, GroupName = "9. Colors")]
        public Brush StackAskBrush { get; set; }
        [Browsable(false)]
        public string StackAskBrushS { get { return Serialize.BrushToString(StackAskBrush); } set { StackAskBrush = Serialize.StringToBrush(value); } }

        [XmlIgnore]
        [Display(Name = "Stacked Bid Outline", Order = 7, GroupName = "9. Colors")]
        public Brush StackBidBrush { get; set; }
        [Browsable(false)]
        public string StackBidBrushS { get { return Serialize.BrushToString(StackBidBrush); } set { StackBidBrush = Serialize.StringToBrush(value); } }

        [XmlIgnore]
        [Display(Name = "Profile", Order = 10, GroupName = "9. Colors")]
        public Brush ProfileBrush { get; set; }
        [Browsable(false)]
        public string ProfileBrushS { get { return Serialize.BrushToString(ProfileBrush); } set { ProfileBrush = Serialize.StringToBrush(value); } }

        [XmlIgnore]
        [Display(Name = "Profile POC", Order = 11, GroupName = "9. Colors")]
        public Brush PocBrush { get; set; }
        [Browsable(false)]
        public string PocBrushS { get { return Serialize.BrushToString(PocBrush); } set { PocBrush = Serialize.StringToBrush(value); } }

        [XmlIgnore]
        [Display(Name = "Value Area", Order = 12, GroupName = "9. Colors")]
        public Brush ValueAreaBrush { get; set; }
        [Browsable(false)]
        public string ValueAreaBrushS { get { return Serialize.BrushToString(ValueAreaBrush); } set { ValueAreaBrush = Serialize.StringToBrush(value); } }

        [XmlIgnore]
        [Display(Name = "Up Bars", Order = 15, GroupName = "9. Colors")]
        public Brush UpBarBrush { get; set; }
        [Browsable(false)]
        public string UpBarBrushS { get { return Serialize.BrushToString(UpBarBrush); } set { UpBarBrush = Serialize.StringToBrush(value); } }

        [XmlIgnore]
        [Display(Name = "Down Bars", Order = 16, GroupName = "9. Colors")]
        public Brush DownBarBrush { get; set; }
        [Browsable(false)]
        public string DownBarBrushS { get { return Serialize.BrushToString(DownBarBrush); } set { DownBarBrush = Serialize.StringToBrush(value); } }

        [XmlIgnore]
        [Display(Name = "Stats Positive", Order = 18, GroupName = "9. Colors")]
        public Brush StatAskBrush { get; set; }
        [Browsable(false)]
        public string StatAskBrushS { get { return Serialize.BrushToString(StatAskBrush); } set { StatAskBrush = Serialize.StringToBrush(value); } }

        [XmlIgnore]
        [Display(Name = "Stats Negative", Order = 19, GroupName = "9. Colors")]
        public Brush StatBidBrush { get; set; }
        [Browsable(false)]
        public string StatBidBrushS { get { return Serialize.BrushToString(StatBidBrush); } set { StatBidBrush = Serialize.StringToBrush(value); } }

        [XmlIgnore]
        [Display(Name = "Stats Neutral", Order = 20, GroupName = "9. Colors")]
        public Brush StatNeutralBrush { get; set; }
        [Browsable(false)]
        public string StatNeutralBrushS { get { return Serialize.BrushToString(StatNeutralBrush); } set { StatNeutralBrush = Serialize.StringToBrush(value); } }

        [XmlIgnore]
        [Display(Name = "Current Price Line", Order = 25, GroupName = "9. Colors")]
        public Brush CurrentPriceBrush { get; set; }
        [Browsable(false)]
        public string CurrentPriceBrushS { get { return Serialize.BrushToString(CurrentPriceBrush); } set { CurrentPriceBrush = Serialize.StringToBrush(value); } }

        #endregion
    }

    // BidAsk = bid | ask columns; Delta = ask - bid; Volume = ask + bid.
    public enum TapePrintLiteStyle
    {
        /// <summary>
        /// The only style with separate bid and ask columns; the other styles fall through to the
        /// single-cell branch.
        /// </summary>
        BidAsk,
        /// <summary>
        /// The cell shows ask minus bid, coloured by its sign.
        /// </summary>
        Delta,
        Volume
    }

    // Where the bar statistics block stands: above the high or below the low.
    public enum TapePrintLiteStatsLocation
    {
        AboveBar,
        BelowBar
    }

    // Diagonal: ask(p) vs bid(p-1). Horizontal: same level.
    public enum TapePrintLiteImbalanceMode
    {
        /// <summary>
        /// Compares with the neighbouring level key, which may have no row and then counts as 0.
        /// </summary>
        Diagonal,
        Horizontal
    }

    // Multiplier: strong >= Ratio x weak. Percentage: (strong-weak)/(strong+weak) >= Ratio.
    public enum TapePrintLiteRatioMode
    {
        Multiplier,
        /// <summary>
        /// ImbalanceRatio is then read as a fraction between 0 and 1.
        /// </summary>
        Percentage
    }
}
