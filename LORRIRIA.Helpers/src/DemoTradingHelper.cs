using System;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Helpers
{
    /// <summary>
    /// Price and money rules of the demo brokers and the backtester. The account currency is USD.
    /// Quote lookups take a plain six-letter pair ("GBPUSD") and return its price, or null when
    /// the pair has no quote.
    /// </summary>
    public static class DemoTradingHelper
    {
        const int ForexContractSize = 100000;
        const int Leverage = 50;

        /// <summary>
        /// A buy opens at the ask and a sell at the bid.
        /// </summary>
        public static double GetTickBasedOpenPrice(EOrderSide side, double bid, double ask)
        {
            return side == EOrderSide.Buy ? ask : bid;
        }

        /// <summary>
        /// A buy closes at the bid and a sell at the ask.
        /// </summary>
        public static double GetTickBasedClosePrice(EOrderSide side, double bid, double ask)
        {
            return side == EOrderSide.Buy ? bid : ask;
        }

        /// <summary>
        /// The take-profit offset from the open price: above it for a buy, below it for a sell.
        /// </summary>
        public static double GetSignedTP(EOrderSide side, double distance)
        {
            return side == EOrderSide.Buy ? distance : -distance;
        }

        /// <summary>
        /// The stop-loss offset from the open price: below it for a buy, above it for a sell.
        /// </summary>
        public static double GetSignedSL(EOrderSide side, double distance)
        {
            return side == EOrderSide.Buy ? -distance : distance;
        }

        /// <summary>
        /// Profit in the quote currency: the price move in the position's favour times lots times
        /// the contract size. Buy 1 lot EURUSD at 1.1000, close 1.1025, contract 100000: 250.
        /// </summary>
        public static double CalculateTotalProfit(EOrderSide side, double openPrice, double closePrice, double lots, int contractSize)
        {
            var move = side == EOrderSide.Buy ? closePrice - openPrice : openPrice - closePrice;
            return move * lots * contractSize;
        }

        /// <summary>
        /// As above, closing at the side's tick-based close price.
        /// </summary>
        public static double CalculateTotalProfit(EOrderSide side, double openPrice, double bid, double ask, double lots, int contractSize)
        {
            return CalculateTotalProfit(side, openPrice, GetTickBasedClosePrice(side, bid, ask), lots, contractSize);
        }

        /// <summary>
        /// The price move per unit, closing at the side's tick-based close price.
        /// </summary>
        public static double CalculateProfitPerShare(EOrderSide side, double openPrice, double bid, double ask)
        {
            return CalculateTotalProfit(side, openPrice, bid, ask, 1, 1);
        }

        /// <summary>
        /// A price move per unit expressed in pips of the given size.
        /// </summary>
        public static double ProfitPerShare2PipsPerShare(double profitPerShare, double pipSize)
        {
            return profitPerShare / pipSize;
        }

        /// <summary>
        /// The price move in the position's favour, in pips.
        /// </summary>
        public static double CalculatePipPL(double openPrice, double currentPrice, double pipSize, EOrderSide side)
        {
            return CalculateTotalProfit(side, openPrice, currentPrice, 1, 1) / pipSize;
        }

        /// <summary>
        /// Converts a profit in the symbol's quote currency to USD: unchanged for xxxUSD, times
        /// the quote currency's xxxUSD price, else divided by its USDxxx price (USDJPY: divided by
        /// USDJPY; EURGBP: times GBPUSD or divided by USDGBP). A symbol that is no currency pair,
        /// or one whose rates have no quote, keeps its profit unchanged.
        /// </summary>
        public static double CalculateProfit(double profit, string symbol, Func<string, double?> quote)
        {
            return profit * (double)ToUsdRate(CurrencyHelper.QuoteCurrency(symbol), quote);
        }

        /// <summary>
        /// The USD value of one unit of the symbol's base currency, found the same way as in
        /// CalculateProfit (EURGBP: the EURUSD price; USDJPY: 1; CHFJPY: 1 / USDCHF).
        /// </summary>
        public static decimal CalculateTransferRate(string symbol, Func<string, double?> quote)
        {
            return ToUsdRate(CurrencyHelper.BaseCurrency(symbol), quote);
        }

        /// <summary>
        /// Margin in USD: lots times a contract of 100000 units, converted by the base currency's
        /// transfer rate, at a leverage of 50. One lot of EURUSD at 1.10 needs 2200.
        /// </summary>
        public static double CalculateMarginForOrder(string symbol, double lots, decimal transferRate)
        {
            return (double)((decimal)lots * ForexContractSize * transferRate / Leverage);
        }

        static decimal ToUsdRate(string currency, Func<string, double?> quote)
        {
            if (currency.Length == 0 || currency == "USD")
                return 1m;
            var direct = quote(currency + "USD");
            if (direct != null && direct.Value != 0)
                return (decimal)direct.Value;
            var inverse = quote("USD" + currency);
            if (inverse != null && inverse.Value != 0)
                return 1m / (decimal)inverse.Value;
            return 1m;
        }
    }
}
