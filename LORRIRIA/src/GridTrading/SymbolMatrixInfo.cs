/*
 * Builds a snapshot of a MatrixItem for reporting a matrix change, copying the symbol, stop-loss,
 * take-profit, market order ticket and alert name. The state decides which stealth lists are
 * copied. Added copies only the current list, and Edited copies both the current and previous
 * lists. Removed sets both properties to the same current list. Any other state leaves both lists
 * null.
 */
using System.Collections.Generic;

namespace LORRIRIA.GridTrading
{
    public class SymbolMatrixInfo
    {
        public SymbolMatrixInfo(MatrixItem matrix, SymbolMatrixState symbolMatrixState)
        {
            Symbol = matrix.Symbol;
            MatrixState = symbolMatrixState;
            StopLoss = matrix.StopLoss;
            TakeProfit = matrix.TakeProfit;
            MarketOrderToken = matrix.MarketOrderToken;
            // Null when there is no activation alert, unlike MatrixItem's alert IDs, which use an
            // empty string.
            AlertName = matrix.TradingSet.ActivationAlert == null ? null : matrix.TradingSet.ActivationAlert.Name;
            switch (symbolMatrixState)
            {
                case SymbolMatrixState.Added:
                    StealthOrdersSet = matrix.StealthOrders;
                    break;
                case SymbolMatrixState.Edited:
                    StealthOrdersSet = matrix.StealthOrders;
                    OldStealthOrdersSet = matrix.OldStealthOrders;
                    break;
                case SymbolMatrixState.Removed:
                    // Both properties point to the same list instance.
                    StealthOrdersSet = OldStealthOrdersSet = matrix.StealthOrders;
                    break;
                    
            }

        }

        
        public string Symbol { get; set; }
        public List<StealthOrder> StealthOrdersSet { get; set; }
        public SymbolMatrixState MatrixState { get; set; }
        public List<StealthOrder> OldStealthOrdersSet { get; set; }
        public int MarketOrderToken { get; set; }
        public string AlertName { get; set; }
        public double StopLoss { get; set; }
        public double TakeProfit { get; set; }
    }

}
