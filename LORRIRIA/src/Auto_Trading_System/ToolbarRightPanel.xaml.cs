/*
 * Describes one chart indicator setup as its type, an ordered list of parameter values and its
 * line series, so setups can be compared, hashed and shown as text. Equality and hashing use only
 * the type and the parameters, never Lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ModulusFE;
using LORRIRIA.GlobalSettings;
using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;
using NLog;
using System.Windows.Controls.Primitives;
using IndicatorType = ModulusFE.IndicatorType;
using LORRIRIA.Broker;
using System.Windows.Threading;


namespace LORRIRIA.Auto_Trading_System
{
    public class IndicatorState
    {
        public IndicatorType IndicatorType { get; set; }
        /// <summary>
        /// Order matters here: Equals compares parameters by position, and ToString joins them in
        /// list order.
        /// </summary>
        public List<object> IndicatorParamStates { get; set; }
        public List<SeriesProperty> Lines { get; set; }

        public IndicatorState()
        {
            IndicatorParamStates = new List<object>();
            Lines = new List<SeriesProperty>();
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            IndicatorState other = obj as IndicatorState;
            if (!IndicatorType.Equals(other.IndicatorType))
            {
                return false;
            }
            if(IndicatorParamStates.Count != other.IndicatorParamStates.Count)
            {
                return false;
            }
            // Pairs each parameter with the one at the same index in the other state, and any
            // mismatch makes the states unequal. The counts were checked first, so the index stays
            // in range.
            return !IndicatorParamStates.Where((t, i) => !t.Equals(other.IndicatorParamStates[i])).Any();
        }

        public override int GetHashCode()
        {
            var hash = 397;
            hash = (hash * 23) + IndicatorType.GetHashCode();
            foreach (var p in IndicatorParamStates)
            {
                // Parameters equal to the exact string SYMBOL are left out of the hash. For
                // example, [14, "SYMBOL"] gives (397*23 + type hash)*11 + 14.
                if (!p.Equals("SYMBOL"))
                    hash = (hash * 11) + p.GetHashCode();
            }
            
            return hash;
        }

        public override string ToString()
        {
            // Here the SYMBOL match ignores case, so [14, "symbol"] prints as the type name
            // followed by (14).
            var param = IndicatorParamStates.Where(p => !p.ToString().Equals("SYMBOL", StringComparison.InvariantCultureIgnoreCase)).ToList();

            return param.Count > 0
                ? $"{IndicatorType}({string.Join(", ", param)})"
                : $"{IndicatorType}()";
        }
    }
}
