/*
 * Pairs a date and a chart tool type with a trade's text description.
 */
using System;
using ModulusFE;

namespace LORRIRIA.BackTest
{
    public class TradeDescription
    {
        public DateTime Date { get; set; }
        public ArtToolType ArtTool { get; set; }
        public string Desc { get; set; }
    }
}
