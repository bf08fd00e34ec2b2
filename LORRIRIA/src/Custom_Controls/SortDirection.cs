/*
 * Sort order for a quote list: by symbol, bid or ask, each descending or ascending.
 */
namespace LORRIRIA.Custom_Controls
{
    internal enum SortDirection
    {
        SymbolDescending,
        SymbolAscending,
        BidDescending,
        BidAscending,
        AskDescending,
        AskAscending
    }
}
