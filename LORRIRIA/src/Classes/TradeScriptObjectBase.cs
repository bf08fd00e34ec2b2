/*
 * Abstract base for trade-script items: each exposes script text, a name, a display name and a
 * Clone. The XmlInclude list lets XML serialization read and write the seven listed subclasses
 * through a base-typed reference.
 */
using System;
using System.Xml.Serialization;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Classes
{
    [Serializable]
    [XmlInclude(typeof(CandleTS))] 
    [XmlInclude(typeof(CurrentValueTS))]
    [XmlInclude(typeof(FixedValueTS))]
    [XmlInclude(typeof(IndicatorTS))]
    [XmlInclude(typeof(TimeTS))] 
    [XmlInclude(typeof(TradeScript.CandlestickTS))]
    [XmlInclude(typeof(TradeScript.CandlestickValueTS))]
    public abstract class TradeScriptObjectBase : IDeepClone<TradeScriptObjectBase>
    {
        public abstract string Script { get; set; }
        public abstract string Name { get; set; }
        public abstract string DisplayName { get; set; }
        public abstract TradeScriptObjectBase Clone();
    }
}
