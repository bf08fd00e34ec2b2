/*
 * Serializable trade-script item whose single script string also serves as its name and display
 * name. The parameterless constructor sets all three to empty strings, and Clone returns a shallow
 * MemberwiseClone copy of the item.
 */
using System;


namespace LORRIRIA.Classes.TradeScript
{
    [Serializable]
    public class CandlestickValueTS : TradeScriptObjectBase
    {
        public override string Script { get; set; }
        public override string Name { get; set; }
        public override string DisplayName { get; set; }


        public CandlestickValueTS(string script)
        {
            Script = script;
            Name = script;
            DisplayName = script;
        }

        public CandlestickValueTS()
        {
            Script = string.Empty;
            Name = string.Empty;
            DisplayName = string.Empty;
        }

        public override TradeScriptObjectBase Clone()
        {
            return MemberwiseClone() as CandlestickValueTS;
        }
    }
}
