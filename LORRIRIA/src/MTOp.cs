/*
 * Turns an order's relative take-profit and stop-loss, given in pips or in currency, into absolute
 * prices measured from a reference price, and writes them back onto the order. The order must
 * still hold relative values when called, since a second call would convert them again. A unit
 * other than None, Pips or Dollars leaves that value unchanged.
 */
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.Broker;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using System;
using NLog;



namespace LORRIRIA
{
    internal static class MTOp
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        internal static double Precision { get; set; }

        static MTOp()
        {
            // The static constructor sets Precision to the smallest positive double.
            Precision = double.Epsilon;
        }
        #region private region

        internal static void SetRelativeTpAndSl(AtsOrder atsOrder, double ask, double bid, double pipSize, double lotSize, double fromBaseCurrencyMultiplier = 1, bool useOpenPrice = false)
        {
            var marketPrice = atsOrder.OpenPrice;

            // A pip size of zero falls back to 0.00001, or to 0.001 for symbols ending in "JPY".
            if ((decimal)pipSize == 0)
            {
                pipSize = 0.00001d;

                if (atsOrder.Symbol.EndsWith("JPY", StringComparison.InvariantCultureIgnoreCase))
                    pipSize = 0.001d;
            }

            // Unless useOpenPrice is set, the reference price comes from the current bid and ask
            // for the order's side in place of the stored open price.
            if (!useOpenPrice)
                marketPrice = DemoTradingHelper.GetTickBasedOpenPrice(atsOrder.Side, bid, ask);

            switch (atsOrder.TpPriceUnit)
            {
                case EPriceUnit.None:
                    atsOrder.TP = 0;
                    break;
                case EPriceUnit.Pips:
                    // Pips scale by pipSize × 10, so 20 with a pip size of 0.00001 moves the price
                    // 0.002, with its sign taken from the order side.
                    atsOrder.TP = marketPrice + DemoTradingHelper.GetSignedTP(atsOrder.Side, pipSize * atsOrder.TP * 10);
                    break;
                case EPriceUnit.Dollars:
                    // Currency becomes a price distance by dividing by the multiplier and by Size
                    // × lotSize; 100 with multiplier 1, size 1 and lot size 100000 moves the price
                    // 0.001.
                    atsOrder.TP = marketPrice + DemoTradingHelper.GetSignedTP(atsOrder.Side, atsOrder.TP / fromBaseCurrencyMultiplier / (atsOrder.Size * lotSize));
                    break;
            }

            switch (atsOrder.SlPriceUnit)
            {
                case EPriceUnit.None:
                    atsOrder.SL = 0;
                    break;
                case EPriceUnit.Pips:
                    atsOrder.SL = marketPrice + DemoTradingHelper.GetSignedSL(atsOrder.Side, pipSize * atsOrder.SL * 10);
                    break;
                case EPriceUnit.Dollars:
                    atsOrder.SL = marketPrice + DemoTradingHelper.GetSignedSL(atsOrder.Side, atsOrder.SL / fromBaseCurrencyMultiplier / (atsOrder.Size * lotSize));
                    break;
            }
        }

        #endregion
    }
}
