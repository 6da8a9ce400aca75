// Stand-in of the NinjaTrader 8 API, so that the indicator builds here. Not the real host.
using System;
using System.Collections.Generic;
using NinjaTrader.Cbi;

namespace NinjaTrader.Cbi
{
    public enum MarketDataType
    {
        Ask,
        Bid,
        Last
    }
}

namespace NinjaTrader.Data
{
    public class MarketDataEventArgs : EventArgs
    {
        public MarketDataType MarketDataType { get; set; }
        public double Price { get; set; }
        public double Bid { get; set; }
        public double Ask { get; set; }
    }

    /// <summary>
    /// The bars of one data series, by bar index. The host builds them tick by tick with AddTick.
    /// </summary>
    public class Bars
    {
        private readonly List<double> opens = new List<double>();
        private readonly List<double> highs = new List<double>();
        private readonly List<double> lows = new List<double>();
        private readonly List<double> closes = new List<double>();
        private readonly List<double> volumes = new List<double>();

        public bool IsTickReplay { get; set; }
        public bool IsFirstBarOfSession { get; set; }
        public int Count { get { return closes.Count; } }

        public double GetOpen(int index) { return opens[index]; }
        public double GetHigh(int index) { return highs[index]; }
        public double GetLow(int index) { return lows[index]; }
        public double GetClose(int index) { return closes[index]; }
        public double GetVolume(int index) { return volumes[index]; }

        // Host side: a trade opens a new bar or extends the last one.
        public void AddTick(double price, long size, bool newBar)
        {
            if (newBar)
            {
                opens.Add(price);
                highs.Add(price);
                lows.Add(price);
                closes.Add(price);
                volumes.Add(0);
            }
            int i = Count - 1;
            highs[i] = Math.Max(highs[i], price);
            lows[i] = Math.Min(lows[i], price);
            closes[i] = price;
            volumes[i] += size;
        }
    }
}
