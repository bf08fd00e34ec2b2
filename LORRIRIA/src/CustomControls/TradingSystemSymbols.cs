/*
 * Holds per-name switches for showing buy, sell and close symbols. It is marked serializable and
 * labelled for display in a property grid.
 */
using System;

namespace LORRIRIA.CustomControls
{
    [Serializable]
    public class TradingSystemSymbols
    {
        [System.ComponentModel.Browsable(false)]
        public string Name { get; set; }
        [System.ComponentModel.Browsable(false)]
        public string DisplayName { get; set; }
        [System.ComponentModel.DisplayName("Show Buy symbols")]
        public bool ShowBuy { get; set; }
        [System.ComponentModel.DisplayName("Show Sell symbols")]
        public bool ShowSell { get; set; }
        [System.ComponentModel.DisplayName("Show Close symbols")]
        public bool ShowClose { get; set; }

        /// <summary>
        /// All three Show flags start as true. The parameterless constructor below leaves the flags
        /// false and both names null.
        /// </summary>
        public TradingSystemSymbols(string name, string dName)
        {
            Name = name;
            ShowSell = ShowBuy = ShowClose = true;
            DisplayName = dName;
        }

        public TradingSystemSymbols()
        { }
    }
}
