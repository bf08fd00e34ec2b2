namespace LORRIRIA.Controls
{
    /// <summary>
    /// The place an action of the broker template comes from; the wave animation runs from it to
    /// the element that shows the result.
    /// </summary>
    public enum CommandSource
    {
        WaveEtherMessage,
        Transactions,
        Retail_Links_Immediate_Order,
        Retail_Links_Pending_Order
    }
}
