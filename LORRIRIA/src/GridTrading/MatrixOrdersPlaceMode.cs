/*
 * Enums for matrix order setup: activation mode, pending or stealth orders, lifecycle state,
 * per-symbol change kind, and which market side orders go.
 */
using System.ComponentModel;

namespace LORRIRIA.GridTrading
{
    public enum ActivationMode { Market, Alert }
    public enum MatrixOrdersType { Pending, Stealth }

    public enum MatrixState { Begin, Wait, Active, Stable };

    public enum SymbolMatrixState { Added, Edited, Removed };

    public enum MatrixOrdersPlaceMode
    {
        [Description("Above The Market")]
        AboveTheMarket,
        [Description("Below The Market")]
        BelowTheMarket,
        [Description("Both Sides")]
        BothSides
    }
}
