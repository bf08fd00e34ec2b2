/*
 * Groups one symbol's bars, trade records, pip size and main-symbol indicator states.
 */
using System.Collections.Generic;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;

namespace LORRIRIA.BackTest
{
    public class TradeHistory
    {
        public string Symbol { get; set; }
        public List<BarData> Bars { get; set; }
        public List<TradeDescription> TradeRecords { get; set; }
        public KeyValuePair<string, List<IndicatorState>> MainSymbol2Indicators { get; set; }
        public double PipSize { get; set; }

        /// <summary>
        /// Starts both lists empty so callers can append to them straight away. The indicator pair
        /// keeps its default value.
        /// </summary>
        public TradeHistory()
        {
            Bars = new List<BarData>();
            TradeRecords = new List<TradeDescription>();
        }
    }
}
