using System;
using System.Xml.Serialization;

namespace LORRIRIA.Chart.Alerts
{
    /// <summary>
    /// Alert conditions compare Value 1 against Value 2, or against a channel bounded by Values 2
    /// and 3. Time uses only Time 1.
    /// </summary>
    [Serializable]
    public enum Condition
    {
        /// <summary>
        /// None is the default value of the enum, so an unset condition reads as None rather than
        /// as a real comparison.
        /// </summary>
        None,
        /// <summary>
        /// Value 1 Crossing Value 2
        /// </summary>
        Crossing,
        /// <summary>
        /// Value 1 Crossing Up Value 2
        /// </summary>
        CrossingUp,
        /// <summary>
        /// Value 1 Crossing Down Value 2
        /// </summary>
        CrossingDown,
        /// <summary>
        /// Value 1 more than Value 2
        /// </summary>
        More,
        /// <summary>
        /// Value 1 more than or equal to Value 2
        /// </summary>
        MoreEqual,
        /// <summary>
        /// Value 1 Lower than Value 2
        /// </summary>
        Less,
        /// <summary>
        /// Value 1 lower than or equal to Value 2
        /// </summary>
        LessEqual,
        /// <summary>
        /// Value 1 equal to Value 2
        /// </summary>
        Equal,
        /// <summary>
        /// Value 1 entering Channel with Value 2 and 3
        /// </summary>
        EnteringChannel,
        /// <summary>
        /// Value 1 exiting Channel with Value 2 and 3
        /// </summary>
        ExitingChannel,
        /// <summary>
        /// Value 1 inside Channel with Value 2 and 3
        /// </summary>
        InsideChannel,
        /// <summary>
        /// Value 1 outside Channel with Value 2 and 3
        /// </summary>
        OutsideChannel,
        /// <summary>
        /// Value 1 move up by Value 2, each new candle start from this price
        /// </summary>
        MoveUp,
        /// <summary>
        /// Value 1 move down by Value 2, each new candle start from this price
        /// </summary>
        MoveDown,
        /// <summary>
        /// Value 1 move up by Value 2, each new candle start from this price
        /// </summary>
        MoveUpPercent,
        /// <summary>
        /// Value 1 move down by Value 2, each new candle start from this price
        /// </summary>
        MoveDownPercent,
        /// <summary>
        /// Time 1
        /// </summary>
        Time,
        /// <summary>
        /// Value 1 Crossing In Value 2, 2 -> ATR, 3 -> PipSize
        /// </summary>
        CrossingIn,
        /// <summary>
        /// Value 1 Crossing Out Value 2, 2 -> ATR, 3 -> PipSize
        /// </summary>
        CrossingOut
    };

    /// <summary>
    /// Trigger decides when a condition is checked: on each price update or only when a new candle
    /// opens.
    /// </summary>
    public enum Trigger
    {
        Price,
        NewCandle
    }

    /// <summary>
    /// Frequency sets whether an alert fires once or rearms after the named interval, from one
    /// minute up to one hour.
    /// </summary>
    public enum Frequency
    {
        Once,
        RearmEvery1Minute,
        RearmEvery5Minute,
        RearmEvery10Minute,
        RearmEvery30Minute,
        RearmEvery1Hour,
    }
}
