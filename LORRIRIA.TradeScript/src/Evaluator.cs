/*
 * Validates a parsed script tree and evaluates it over a list of price records. Check walks the
 * tree, rejects unknown names and misplaced arguments, fills Names and stores on each CallNode its
 * argument layout in Slots. Eval turns any node into a double?[] with one entry per record and
 * memoises it per node in _cache, so a shared subtree is computed once. Calls are handed to
 * Functions with a FunctionArgs. The helpers at the end let functions build series and move them
 * in and out of ModulusFE Recordset and Field objects, whose positions start at 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModulusFE;
using ModulusFE.Tasdk;

namespace LORRIRIA.TradeScript
{
    /// <summary>
    /// Checks parsed scripts and works each node out as a series over all records, so that
    /// functions such as CROSSOVER and REF can look back. A value is null where it can't be worked
    /// out yet (too few records before it); true is 1 and false 0.
    /// </summary>
    internal class Evaluator
    {
        /// <summary>
        /// The names that evaluate to a record series; Check records these in Names.
        /// </summary>
        internal static readonly string[] Series = { "OPEN", "HIGH", "LOW", "CLOSE", "VOLUME", "TIME" };

        /// <summary>
        /// Average types, as the indicator dialogs write them, and the kind each names; the
        /// wizard writes the kind's own name (TIMESERIES, TRIANGLUAR).
        /// </summary>
        internal static readonly Dictionary<string, IndicatorType> AverageTypes = new Dictionary<string, IndicatorType>
        {
            { "SIMPLE", IndicatorType.Simple },
            { "EXPONENTIAL", IndicatorType.Exponential },
            { "TIME_SERIES", IndicatorType.TimeSeries },
            { "TIMESERIES", IndicatorType.TimeSeries },
            { "TRIANGULAR", IndicatorType.Triangluar },
            { "TRIANGLUAR", IndicatorType.Triangluar },
            { "VARIABLE", IndicatorType.Variable },
            { "WEIGHTED", IndicatorType.Weighted },
            { "VOLATILITY", IndicatorType.Volatility },
            { "WILDER", IndicatorType.Wilder }
        };

        private readonly List<DataRecord> _records;
        /// <summary>
        /// Memo of each node's series, keyed by the node object; it is never cleared.
        /// </summary>
        private readonly Dictionary<Node, double?[]> _cache = new Dictionary<Node, double?[]>();
        /// <summary>
        /// Built once by Bars() with no replacement series and then reused; a call with a close or
        /// volume series always builds a fresh set.
        /// </summary>
        private Recordset _bars;

        /// <summary>
        /// Texts of the calls and series the checked script uses, in the order met.
        /// </summary>
        public readonly List<string> Names = new List<string>();

        public Evaluator(List<DataRecord> records)
        {
            // A null list counts as empty, so Count is 0 and every series is empty.
            _records = records ?? new List<DataRecord>();
        }

        public List<DataRecord> Records
        {
            get { return _records; }
        }

        public int Count
        {
            get { return _records.Count; }
        }

        #region Check

        public void Check(Node node)
        {
            // NameNodes are checked against the known sets; NumberNode, TimeNode and other leaves
            // fall through with nothing to check.
            var name = node as NameNode;
            if (name != null)
            {
                // CheckCall never calls Check on 'M' and 'X' arguments, so an average type only
                // gets through in those places.
                if (AverageTypes.ContainsKey(name.Name))
                    throw new ScriptException(name.Name + " is an average type and may only be an argument of an indicator", node.Line, node.Column);
                // Only record series are added to Names; TRUE, FALSE and pattern names are
                // accepted but not recorded.
                if (Series.Contains(name.Name))
                    Names.Add(node.Text);
                else if (name.Name != "TRUE" && name.Name != "FALSE" && Candlesticks.IndexOf(name.Name) < 0)
                    throw new ScriptException("Unknown name '" + node.Text + "'", node.Line, node.Column);
                return;
            }

            var unary = node as UnaryNode;
            if (unary != null)
            {
                Check(unary.Operand);
                return;
            }

            var binary = node as BinaryNode;
            if (binary != null)
            {
                Check(binary.Left);
                Check(binary.Right);
                return;
            }

            var call = node as CallNode;
            if (call != null)
                CheckCall(call);
        }

        private void CheckCall(CallNode call)
        {
            // Unknown functions fail here; Compute later looks the name up again without a null
            // test.
            var function = Functions.Find(call.Name);
            if (function == null)
                throw new ScriptException("Unknown function '" + call.Name + "'", call.Line, call.Column);

            call.Slots = Slots(function.Args, call.Args);
            if (call.Slots == null)
            {
                // Upper-case letters in Args mark required places and lower-case ones optional
                // places; e.g. Args "SNn" gives 2 required and the message "2 to 3".
                var required = function.Args.Count(char.IsUpper);
                var count = required == function.Args.Length ? required.ToString() : required + " to " + function.Args.Length;
                throw new ScriptException(string.Format("{0} takes {1} argument(s), not {2}", call.Name, count, call.Args.Count), call.Line, call.Column);
            }

            for (int i = 0; i < call.Slots.Length; i++)
            {
                var arg = call.Slots[i];
                if (arg == null)
                    continue;
                // The 1-based position as written, not the slot index, so messages match what the
                // user typed even when a 'v' place was skipped.
                var number = call.Args.IndexOf(arg) + 1;
                var type = arg as NameNode;
                switch (char.ToUpperInvariant(function.Args[i]))
                {
                    // Series places are checked recursively; an 'N' place needs a literal number,
                    // which may be negated, not an expression.
                    case 'S':
                    case 'V':
                        Check(arg);
                        break;
                    case 'N':
                        if (Constant(arg) == null)
                            throw new ScriptException(string.Format("Argument {0} of {1} must be a number", number, call.Name), arg.Line, arg.Column);
                        break;
                    case 'M':
                        // 'M' takes only an average type name, while 'X' takes either that or a
                        // literal number.
                        if (type == null || !AverageTypes.ContainsKey(type.Name))
                            throw new ScriptException(string.Format("Argument {0} of {1} must be an average type ({2})", number, call.Name, string.Join(", ", AverageTypes.Keys)), arg.Line, arg.Column);
                        break;
                    case 'X':
                        if (Constant(arg) == null && (type == null || !AverageTypes.ContainsKey(type.Name)))
                            throw new ScriptException(string.Format("Argument {0} of {1} must be a number or an average type", number, call.Name), arg.Line, arg.Column);
                        break;
                }
            }
            // Added after its arguments, so Names lists inner calls before the call that holds
            // them.
            Names.Add(call.Text);
        }

        /// <summary>
        /// The arguments in the places of a function's Args, null where one is left out, or null
        /// when they don't fit. A 'v' place (a series the chart indicator takes, such as its volume,
        /// that a script may leave out) takes its argument unless that is a number or is needed
        /// for the required places after it; other places left out are the last ones.
        /// </summary>
        private static Node[] Slots(string places, List<Node> args)
        {
            var slots = new Node[places.Length];
            int next = 0;
            // Fills places from left to right. E.g. places "SvN" with (CLOSE, 14): CLOSE goes to
            // S, the 'v' place is skipped because 14 is a constant, and N gets 14. With (CLOSE,
            // VOLUME, 14): two arguments remain for one required place after 'v', so 'v' takes
            // VOLUME.
            for (int i = 0; i < places.Length && next < args.Count; i++)
            {
                if (places[i] == 'v' && (Constant(args[next]) != null || args.Count - next <= places.Skip(i + 1).Count(char.IsUpper)))
                    continue;
                slots[i] = args[next++];
            }
            // Fails when arguments are left over or a required place stayed empty; e.g. places
            // "SN" with one argument leave N empty and give null.
            return next < args.Count || slots.Where((s, i) => s == null && char.IsUpper(places[i])).Any() ? null : slots;
        }

        /// <summary>
        /// The value of a number, or of a minus sign before one; null for anything else.
        /// </summary>
        internal static double? Constant(Node node)
        {
            // A negated non-constant stays null, so -CLOSE gives null, while --5 gives 5.
            var number = node as NumberNode;
            if (number != null)
                return number.Value;
            var unary = node as UnaryNode;
            if (unary != null && unary.Op == "-")
                return -Constant(unary.Operand);
            return null;
        }

        #endregion

        #region Evaluation

        public double?[] Eval(Node node)
        {
            double?[] result;
            if (!_cache.TryGetValue(node, out result))
                _cache[node] = result = Compute(node);
            return result;
        }

        private double?[] Compute(Node node)
        {
            var number = node as NumberNode;
            if (number != null)
                return Fill(number.Value);

            var time = node as TimeNode;
            // A time literal evaluates to its Minutes, the unit TIME uses for each record's time
            // of day.
            if (time != null)
                return Fill(time.Minutes);

            var name = node as NameNode;
            if (name != null)
                return Name(name.Name);

            var unary = node as UnaryNode;
            if (unary != null)
            {
                var x = Eval(unary.Operand);
                // Any operator other than minus is logical negation: 0 becomes 1, any non-zero
                // becomes 0, and null stays null.
                return unary.Op == "-" ? Map(x, v => -v) : Map(x, v => v == null ? null : (double?)(v == 0 ? 1 : 0));
            }

            var binary = node as BinaryNode;
            if (binary != null)
                return Binary(binary);

            // Only a CallNode is left at this point; any other node type fails the cast.
            var call = (CallNode)node;
            return Functions.Find(call.Name).Compute(new FunctionArgs(this, call));
        }

        private double?[] Name(string name)
        {
            switch (name)
            {
                case "OPEN":
                    return _records.Select(r => (double?)r.Open).ToArray();
                case "HIGH":
                    return _records.Select(r => (double?)r.High).ToArray();
                case "LOW":
                    return _records.Select(r => (double?)r.Low).ToArray();
                case "CLOSE":
                    return _records.Select(r => (double?)r.Close).ToArray();
                case "VOLUME":
                    return _records.Select(r => (double?)r.Volume).ToArray();
                case "TIME":
                    // Whole minutes since midnight; e.g. 09:30:45 gives 570.
                    return _records.Select(r => (double?)Math.Floor(r.DateTime.TimeOfDay.TotalMinutes)).ToArray();
                case "TRUE":
                    return Fill(1);
                case "FALSE":
                    return Fill(0);
                default:
                    // A pattern name used as a value is its 1-based place in Candlesticks.Names;
                    // e.g. DOJI is 2.
                    return Fill(Candlesticks.IndexOf(name) + 1);
            }
        }

        private double?[] Binary(BinaryNode node)
        {
            // CANDLESTICKPATTERN() = NAME, on either side, is not compared as numbers:
            // Candlesticks.Find tests that one pattern directly, so a record matching several
            // patterns still compares true, whereas the number from First would show only the
            // first match. Other operators fall through to the numeric path.
            var pattern = PatternTest(node.Left, node.Right) ?? PatternTest(node.Right, node.Left);
            if (pattern != null && (node.Op == "=" || node.Op == "!="))
            {
                var found = Candlesticks.Find(pattern, _records);
                // != turns 1 into 0 and 0 into 1, and keeps the warm-up nulls.
                return node.Op == "=" ? found : Map(found, v => v == null ? null : (double?)(1 - v));
            }

            double?[] a = Eval(node.Left), b = Eval(node.Right);
            switch (node.Op)
            {
                case "AND":
                    // Three-valued AND: a 0 on either side gives 0 even when the other side is
                    // null; otherwise any null gives null.
                    return Map(a, b, (x, y) => x == 0 || y == 0 ? 0 : x == null || y == null ? null : (double?)1);
                case "OR":
                    // A non-zero on either side gives 1 even beside a null; only two known zeros
                    // give 0.
                    return Map(a, b, (x, y) => (x != null && x != 0) || (y != null && y != 0) ? 1 : x == null || y == null ? null : (double?)0);
                case "+":
                    // Lifted double? arithmetic, so a null on either side gives null.
                    return Map(a, b, (x, y) => x + y);
                case "-":
                    return Map(a, b, (x, y) => x - y);
                case "*":
                    return Map(a, b, (x, y) => x * y);
                case "/":
                    // Division by zero gives null instead of infinity, and a null side also gives
                    // null.
                    return Map(a, b, (x, y) => y == 0 ? null : x / y);
                default:
                    // Comparisons involving null give null; any operator not matched above reaches
                    // Compare.
                    return Map(a, b, (x, y) => x == null || y == null ? null : (double?)(Compare(node.Op, x.Value, y.Value) ? 1 : 0));
            }
        }

        private static bool Compare(string op, double x, double y)
        {
            switch (op)
            {
                case "=":
                    return x == y;
                case "!=":
                    return x != y;
                case "<":
                    return x < y;
                case ">":
                    return x > y;
                case "<=":
                    return x <= y;
                default:
                    // Any operator not listed is treated as >=.
                    return x >= y;
            }
        }

        /// <summary>
        /// The pattern name when the comparison is CANDLESTICKPATTERN() against one, else null.
        /// </summary>
        private static string PatternTest(Node call, Node pattern)
        {
            var c = call as CallNode;
            var p = pattern as NameNode;
            // Only a bare pattern name qualifies; the call's own arguments aren't examined.
            return c != null && c.Name == "CANDLESTICKPATTERN" && p != null && Candlesticks.IndexOf(p.Name) >= 0 ? p.Name : null;
        }

        #endregion

        #region Helpers for the functions

        internal double?[] Fill(double value)
        {
            // One value per record, so the series has Count entries.
            return Enumerable.Repeat((double?)value, Count).ToArray();
        }

        internal static double?[] Map(double?[] a, Func<double?, double?> f)
        {
            return a.Select(f).ToArray();
        }

        internal static double?[] Map(double?[] a, double?[] b, Func<double?, double?, double?> f)
        {
            // Indexes b by a's positions, so b needs at least as many entries as a.
            return a.Select((v, i) => f(v, b[i])).ToArray();
        }

        /// <summary>
        /// The records as open, high, low, close and volume fields; close and volume replaced by
        /// the given series when one is given.
        /// </summary>
        internal Recordset Bars(double?[] close = null, double?[] volume = null)
        {
            if (close == null && volume == null && _bars != null)
                return _bars;
            var recordset = new Recordset();
            recordset.AddField(ToField("Open", Name("OPEN")));
            recordset.AddField(ToField("High", Name("HIGH")));
            recordset.AddField(ToField("Low", Name("LOW")));
            recordset.AddField(ToField("Close", close ?? Name("CLOSE")));
            recordset.AddField(ToField("Volume", volume ?? Name("VOLUME")));
            // Only the unmodified set is cached, so a replaced close or volume series never
            // appears in later calls.
            if (close == null && volume == null)
                _bars = recordset;
            return recordset;
        }

        internal static Field ToField(string name, double?[] values)
        {
            var field = new Field(values.Length, name);
            for (int i = 0; i < values.Length; i++)
                field.SetValue(i + 1, values[i]);
            return field;
        }

        /// <summary>
        /// A result field as a series; NaN and infinity read as null.
        /// </summary>
        internal double?[] FromField(Recordset recordset, string name)
        {
            var field = recordset.GetField(name);
            // Reads positions 1 to Count back into indices 0 to Count - 1; e.g. a NaN at position
            // 1 becomes null at index 0.
            return Enumerable.Range(1, Count).Select(i =>
            {
                var v = field.Value(i);
                return v == null || double.IsNaN(v.Value) || double.IsInfinity(v.Value) ? null : v;
            }).ToArray();
        }

        #endregion
    }
}
