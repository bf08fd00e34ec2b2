/*
 * Holds a rule script as rows. Each row compares two script objects by a condition and names a
 * next action that joins it to what follows. GetScript turns one row into text, and Clone
 * deep-copies a script down to each row's two objects.
 */
using System.Collections.Generic;
using LORRIRIA.Classes;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Auto_Trading_System
{
    [System.Serializable]
    public class SimpleScript : IDeepClone<SimpleScript>
    {
        public List<SimpleScriptRow> ScriptRows { get; set; }

        public SimpleScript()
        {
            ScriptRows = new List<SimpleScriptRow>();
        }
        public SimpleScript Clone()
        {
            // MemberwiseClone would share the row list, so a fresh list of cloned rows replaces
            // it; otherwise editing the copy's rows would change this script.
            var result = MemberwiseClone() as SimpleScript;
            result.ScriptRows = new List<SimpleScriptRow>();
            foreach (var scriptRow in ScriptRows)
            {
                result.ScriptRows.Add(scriptRow.Clone());
            }
            return result;
        }
    }

    [System.Serializable]
    public class SimpleScriptRow : LORRIRIA.Interfaces.IDeepClone<SimpleScriptRow>
    {
        public TradeScriptObjectBase Obj1 { get; set; }

        public TradeScriptObjectBase Obj2 { get; set; }

        public EConditionTypes Condition { get; set; }

        public ENextActionTypes NextAction { get; set; }

        public SimpleScriptRow(TradeScriptObjectBase obj1, TradeScriptObjectBase obj2, EConditionTypes condition, ENextActionTypes nextAction)
        {
            Obj1 = obj1;
            Obj2 = obj2;
            Condition = condition;
            NextAction = nextAction;
        }

        public SimpleScriptRow()
        {
            Obj1 = null;
            Obj2 = null;
            Condition = EConditionTypes.Equals;
            NextAction = ENextActionTypes.Non;
        }

        /// <summary>
        /// Builds "left op right next " with a trailing space, where next is the next action's enum
        /// name or empty for Non. For example, Greater with scripts A and B and Non gives "A &gt; B
        /// ". Intersects gives "CROSSOVER(A, B) next", and a condition outside the switch gets an
        /// empty operator.
        /// </summary>
        public string GetScript()
        {
            var next = NextAction != ENextActionTypes.Non ? NextAction.ToString() : string.Empty;
            if (Condition == EConditionTypes.Intersects)
            {
                return string.Format("CROSSOVER({0}, {1}) {2} ", Obj1.Script, Obj2.Script, next);
            }
            var op = string.Empty;
            switch (Condition)
            {
                case EConditionTypes.Equals:
                    op = "=";
                    break;
                case EConditionTypes.NotEquals:
                    op = "!=";
                    break;
                case EConditionTypes.Greater:
                    op = ">";
                    break;
                case EConditionTypes.GreaterOrEquals:
                    op = ">=";
                    break;
                case EConditionTypes.Less:
                    op = "<";
                    break;
                case EConditionTypes.LessOrEquals:
                    op = "<=";
                    break;
            }
            return string.Format("{0} {1} {2} {3} ", Obj1.Script, op, Obj2.Script, next);
        }

        public SimpleScriptRow Clone()
        {
            // The enum fields are copied by MemberwiseClone, and both objects are replaced with
            // their own clones so the copy shares no script objects with this row.
            var result = MemberwiseClone() as SimpleScriptRow;
            result.Obj1 = Obj1.Clone();
            result.Obj2 = Obj2.Clone();
            return result;
        }
    }
}
