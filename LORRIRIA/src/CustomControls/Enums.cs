namespace LORRIRIA.CustomControls
{
    /// <summary>
    /// LockedItem marks entries that cannot be dragged or reordered.
    /// </summary>
    public enum ListObjectType
    {
        Indicator,
        Pattern,
        TradingIndicator,
        TradingSymbols,

        /// <summary>
        /// This item will not be able to drop or move
        /// </summary>
        LockedItem

    }

    /// <summary>
    /// Node is a grouping entry in the tree rather than an object.
    /// </summary>
    public enum TreeObjectType
    {
        Indicator,
        Pattern,
        TradingIndicator,
        CustomIndicators,
        Node
    }

}
