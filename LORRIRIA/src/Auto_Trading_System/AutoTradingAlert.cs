using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using LORRIRIA.Interfaces;
using LORRIRIA.TradeScript;

namespace LORRIRIA.Auto_Trading_System
{
    /// <summary>
    /// One rule of a trading system: a script and the trading action taken when the script answers
    /// "ALERT" on the last bar. Saved alone as a trading script (.tsc) or inside a system (.ats).
    /// </summary>
    [Serializable]
    public class AutoTradingAlert : IDeepClone<AutoTradingAlert>
    {
        [NonSerialized]
        private ATSSystem _system;
        [NonSerialized]
        private ChartSelection _selection;
        [NonSerialized]
        private Script _engine;

        public string AlertName { get; set; }

        /// <summary>
        /// The name of the system running the alert.
        /// </summary>
        public string TSName { get; set; }

        public string Script { get; set; }

        /// <summary>
        /// The wizard rows the script was built from; null for a typed script.
        /// </summary>
        public SimpleScript SimpleScript { get; set; }

        public string Password { get; set; }

        public TradingActionBase TradingAction { get; set; }

        public AutoTradingAlert()
        {
            AlertName = string.Empty;
            TSName = string.Empty;
            Script = string.Empty;
        }

        /// <summary>
        /// The system that runs the alert, set when the system starts.
        /// </summary>
        [XmlIgnore]
        internal ATSSystem System
        {
            get { return _system; }
            set { _system = value; }
        }

        /// <summary>
        /// Remembers the chart selection the alert runs on; an order for "[Auto]" trades its symbol.
        /// </summary>
        public void Start(ChartSelection selection)
        {
            _selection = selection;
        }

        public ChartSelection GetSelection()
        {
            return _selection;
        }

        /// <summary>
        /// Runs the script over the bars and gives the engine's answer for the last one.
        /// </summary>
        internal string Check(IEnumerable<BarData> bars)
        {
            if (_engine == null)
                _engine = new Script();
            _engine.m_records = bars.Select(BarData2DataRecord).ToList();
            return _engine.RunScript(Script, false);
        }

        /// <summary>
        /// Takes the alert's trading action through the system running it; does nothing once the
        /// system has stopped.
        /// </summary>
        public void ExecuteTradingAction()
        {
            var system = _system;
            if (system != null)
                system.Execute(this);
        }

        public static DataRecord BarData2DataRecord(BarData bar)
        {
            return new DataRecord
            {
                DateTime = bar.Date,
                Open = bar.Open,
                High = bar.High,
                Low = bar.Low,
                Close = bar.Close,
                Volume = bar.Volume
            };
        }

        /// <summary>
        /// A copy with its own trading action and wizard rows, not attached to any system.
        /// </summary>
        public AutoTradingAlert Clone()
        {
            var clone = (AutoTradingAlert)MemberwiseClone();
            clone._system = null;
            clone._engine = null;
            clone.TradingAction = TradingAction == null ? null : TradingAction.Clone();
            clone.SimpleScript = SimpleScript == null ? null : SimpleScript.Clone();
            return clone;
        }

        public override string ToString()
        {
            return AlertName;
        }
    }
}
