/*
 * Holds the settings and collected state of one backtest run in a single mutable object: run
 * settings, orders, account data, per-symbol market data and indicator states. The parameterless
 * constructor assigns nothing, so every list and dictionary starts null until a caller sets it.
 */
using System.Collections.Generic;
using LORRIRIA.Interfaces;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.BackTest;

namespace LORRIRIA.Classes.Backtest
{
    public class BacktestResultInputParams
    {
        public string Symbol { get; set; }
        public int Interval { get; set; }
        public string Periodicity { get; set; }
        public int Amount { get; set; }
        public string TradingSystemName { get; set; }

        /// <summary>
        /// Orders sit in three separate lists by stage, and nothing in this class moves an order
        /// between them.
        /// </summary>
        public List<AtsOrder> PendingOrders { get; set; }
        public List<AtsOrder> OpenOrders { get; set; }
        public List<AtsOrder> CloseOrders { get; set; }

        public AccountInfo Info { get; set; }

        public Dictionary<string, List<BarData>> Symbol2Bars { get; set; }
        public List<IndicatorState> Indicators { get; set; }

        public Dictionary<string, double> Symbol2PipSize { get; set; }
        public Dictionary<string, TickData> Symbol2LastTicks { get; set; }

        public BacktestResultInputParams() {}
    }
}
