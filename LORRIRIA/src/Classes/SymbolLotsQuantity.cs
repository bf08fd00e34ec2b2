/*
 * Pairs a symbol with the lot quantity stored for it.
 */
using System;

namespace LORRIRIA.Classes
{
    [Serializable]
    public class SymbolLotsQuantity
    {
        public string Symbol { get; set; }
        public double Quantity { get; set; }
    }
}
