#region using

using LORRIRIA.Interfaces;
using RemoteNASDAQLastSale = LORRIRIA.KiBotXignite.RemoteNASDAQLastSale;

#endregion

#region Classes

sealed partial class LastSaleQuoteFeed
{
    #region Internal Methods

    /// <summary>
    /// Passes the last sales the service answered successfully
    /// </summary>
    private static bool LastSaleFilter(RemoteNASDAQLastSale.LastSaleQuote quote)
    {
        return quote.Outcome == RemoteNASDAQLastSale.OutcomeTypes.Success;
    }

    /// <summary>
    /// Passes the quotes that carry a price
    /// </summary>
    private static bool QuoteFilter(QuoteData quote)
    {
        return quote.Price > 0;
    }

    #endregion //Internal Methods
}

#endregion //Classes
