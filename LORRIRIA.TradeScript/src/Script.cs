using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRIRIA.TradeScript
{
    /// <summary>
    /// Runs a trading script over m_records and answers for the last record: "ALERT" when the
    /// script holds there, an empty text when it doesn't, and a text starting with "Error: " when
    /// it can't be run.
    /// </summary>
    public class Script
    {
        public const string Alert = "ALERT";
        public const string NotEnoughData = "Error: Not enough data available to run script";

        /// <summary>
        /// The bars, oldest first.
        /// </summary>
        public List<DataRecord> m_records = new List<DataRecord>();

        /// <summary>
        /// The calls and series the last run used, each as written in the script, e.g.
        /// "SMA(CLOSE, 14)" and "CLOSE".
        /// </summary>
        public List<string> VariableNames { get; private set; }

        public Script()
        {
            VariableNames = new List<string>();
        }

        /// <summary>
        /// With throwOnError, a script that can't be read or run throws instead of answering with
        /// the error text. Too few records for the script's functions is not such an error: it
        /// answers NotEnoughData.
        /// </summary>
        public string RunScript(string script, bool throwOnError)
        {
            var evaluator = new Evaluator(m_records);
            try
            {
                var node = new Parser(script).Parse();
                evaluator.Check(node);
                VariableNames = evaluator.Names.Distinct().ToList();
                if (evaluator.Count == 0)
                    return NotEnoughData;
                var last = evaluator.Eval(node).Last();
                if (last == null)
                    return NotEnoughData;
                return last.Value != 0 ? Alert : string.Empty;
            }
            catch (Exception e)
            {
                // A fault while running a script that passed the checks (a period of 0, say) is
                // answered as a script error is.
                VariableNames = evaluator.Names.Distinct().ToList();
                if (!throwOnError)
                    return "Error: " + e.Message;
                if (e is ScriptException)
                    throw new InvalidOperationException(e.Message, e);
                throw;
            }
        }
    }
}
