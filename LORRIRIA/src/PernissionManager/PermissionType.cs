/*
 * Lists the feature permissions that can be checked, one member per gated tool, feed or trading
 * feature; members are numbered from zero in order, so inserting or reordering shifts their
 * values.
 */
namespace LORRIRIA.PernissionManager
{
    public enum PermissionType
    {
        ExtraPriceStylesAllowed,
        PowerFibonacciTool,
        DivergentZoneSystem,
        ActTraderDataFeed,
        FeedSwitcher,
        SkyTrader,
        AddToPosition,
        AddToPositionOL,
        Matrix,
        MatrixCalculator,
        PowerFundyTrading,
        PowerFundyTradingEmp,
        AddToPositionOLNew,
        ExportAllowed,
        SupplyAndDemand,
        SupplyAndDemandAuto
    }
}
