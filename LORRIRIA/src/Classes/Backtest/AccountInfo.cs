/*
 * Plain data holder for a backtest account: deposit, balance, highest balance, broker, leverage
 * and equity amounts by date.
 */
using System.Collections.Generic;

namespace LORRIRIA.Classes.Backtest
{
    public class AccountInfo
    {
        public double Deposit { get; set; }
        public double Balance { get; set; }
        public double HighestBalance { get; set; }
        public string BrokerName { get; set; }
        public double Leverage { get; set; }
        public List<AmountPerDate> EquityProgress { get; set; }

        public AccountInfo()
        {
            // Starts with an empty list so equity points can be appended without a null check.
            EquityProgress = new List<AmountPerDate>();
        }
    }
}
