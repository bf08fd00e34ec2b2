/*
 * Carries the inputs for a detailed trade chart: the opened and closed orders, the bars and pip
 * size for each symbol, and the indicator states tied to the main symbol.
 */
using System.Collections.Generic;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.Interfaces;

namespace LORRIRIA.BackTest
{
    /// <summary>Describes general parameters of the detalazided chart.</summary>
    public class ChartTradesInputParams
    {
        public List<AtsOrder> OpenOrders { get; set; }
        public List<AtsOrder> CloseOrders { get; set; }
        public Dictionary<string, List<BarData>> Symbol2Bars { get; set; }
        public KeyValuePair<string, List<IndicatorState>> MainSymbol2Indicators { get; set; }
        public Dictionary<string, double> Symbol2PipSize { get; set; }
    }
}
