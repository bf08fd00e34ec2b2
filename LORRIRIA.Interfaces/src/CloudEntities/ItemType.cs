/*
 * Enumerates six item kinds, numbered 0 to 5 in declaration order.
 */
namespace LORRIRIA.Interfaces.CloudEntities
{
    public enum ItemType
    {
        Workspace,
        Chart,
        Indicator,
        TradingSystem,
        TradingScript,
        Template
    }
}
