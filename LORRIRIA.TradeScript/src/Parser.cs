/*
 * Turns script text into a tree of nodes in two passes. The constructor tokenizes the whole text
 * at once into tokens that record their line and column. Parse then reads those tokens by
 * recursive descent, one method per precedence level, from ParseOr down to ParsePrimary. Every
 * node is stamped with its position and its source text. Errors at either stage are raised as
 * ScriptException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace LORRIRIA.TradeScript
{
    /// <summary>
    /// A script error with the place it was found; the message names line and column.
    /// </summary>
    internal class ScriptException : Exception
    {
        public ScriptException(string message, int line, int column)
            : base(string.Format("{0} at line {1}, column {2}", message, line, column))
        {
        }

        public ScriptException(string message) : base(message)
        {
        }
    }

    internal enum TokenKind
    {
        Number,
        Name,
        Symbol,
        /// <summary>
        /// Tokenize always appends exactly one End token last. The parser never consumes it, so
        /// Peek stays in range however far parsing gets.
        /// </summary>
        End
    }

    internal class Token
    {
        public TokenKind Kind;
        public string Text;
        /// <summary>
        /// This is the offset of the token's first character in the script. Finish uses it to cut
        /// node text.
        /// </summary>
        public int Position;
        public int Line;
        /// <summary>
        /// Columns are 1-based and counted from the character after the last newline.
        /// </summary>
        public int Column;

        public override string ToString()
        {
            return Kind == TokenKind.End ? "end of script" : "'" + Text + "'";
        }
    }

    /// <summary>
    /// A parsed piece of the script. Text is the piece as written, which is what VariableNames
    /// lists for calls and series.
    /// </summary>
    internal abstract class Node
    {
        public int Line;
        public int Column;
        /// <summary>
        /// Text is the raw source span from the node's first token to its last consumed token, with
        /// inner spacing kept. A bracketed expression's Text leaves out its own brackets.
        /// </summary>
        public string Text;
    }

    internal class NumberNode : Node
    {
        public double Value;
    }

    /// <summary>
    /// A bare name: a series (CLOSE), a candlestick pattern (DOJI), an average type (SIMPLE), TRUE
    /// or FALSE. Name is upper case.
    /// </summary>
    internal class NameNode : Node
    {
        public string Name;
    }

    internal class CallNode : Node
    {
        public string Name;
        /// <summary>
        /// Args are kept in written order. An empty first argument is skipped, so it is not counted
        /// here.
        /// </summary>
        public List<Node> Args = new List<Node>();

        /// <summary>
        /// The arguments in the places of the function's arguments, null where one is left out;
        /// set by the check.
        /// </summary>
        public Node[] Slots;
    }

    /// <summary>
    /// TIME(hh:mm), held as minutes after midnight.
    /// </summary>
    internal class TimeNode : Node
    {
        /// <summary>
        /// Minutes is hours * 60 + minutes, so it is always 0 to 1439.
        /// </summary>
        public double Minutes;
    }

    internal class UnaryNode : Node
    {
        public string Op;
        public Node Operand;
    }

    internal class BinaryNode : Node
    {
        /// <summary>
        /// Comparisons are normalized before they land here: "==" is stored as "=" and "&lt;&gt;"
        /// as "!=".
        /// </summary>
        public string Op;
        public Node Left;
        public Node Right;
    }

    /// <summary>
    /// Reads a script into nodes. Grammar, loosest first: OR, AND, NOT, one comparison
    /// (= == != &lt;&gt; &lt; &gt; &lt;= &gt;=), + -, * /, unary minus, then numbers, names, calls
    /// and brackets. Names and keywords ignore case.
    /// </summary>
    internal class Parser
    {
        /// <summary>
        /// The two-character symbols come first because Array.Find returns the first match. "&lt;="
        /// must be matched before "&lt;", otherwise "a&lt;=b" would split into "&lt;" and "=".
        /// </summary>
        private static readonly string[] Symbols = { "==", "!=", "<>", "<=", ">=", "=", "<", ">", "+", "-", "*", "/", "(", ")", ",", ":" };

        private readonly string _text;
        private readonly List<Token> _tokens = new List<Token>();
        private int _index;

        public Parser(string text)
        {
            _text = text ?? string.Empty;
            // Because tokenizing happens here, an unknown character throws from the constructor
            // before Parse is called.
            Tokenize();
        }

        public Node Parse()
        {
            // This catches empty or whitespace-only text.
            if (Peek.Kind == TokenKind.End)
                throw Error("Script is empty", Peek);
            var node = ParseOr();
            // Leftover tokens are an error. For example, "CLOSE > 1 2" fails at '2'.
            if (Peek.Kind != TokenKind.End)
                throw Error("Unexpected " + Peek, Peek);
            return node;
        }

        private Token Peek
        {
            get { return _tokens[_index]; }
        }

        private static ScriptException Error(string message, Token at)
        {
            return new ScriptException(message, at.Line, at.Column);
        }

        private void Tokenize()
        {
            // lineStart is the offset of the current line's first character. Columns are derived
            // from it.
            int line = 1, lineStart = 0, i = 0;
            while (true)
            {
                while (i < _text.Length && char.IsWhiteSpace(_text[i]))
                {
                    if (_text[i] == '\n')
                    {
                        line++;
                        lineStart = i + 1;
                    }
                    i++;
                }
                // The token is added before its kind is known. At the end of the text, its
                // Position equals the text length.
                var token = new Token { Position = i, Line = line, Column = i - lineStart + 1 };
                _tokens.Add(token);
                if (i >= _text.Length)
                {
                    token.Kind = TokenKind.End;
                    token.Text = string.Empty;
                    return;
                }
                var c = _text[i];
                int start = i;
                // A number starts with a digit or with '.' followed by a digit, so ".5" is a
                // number and a lone '.' is an unknown character. Dots are taken freely, so "1.2.3"
                // is one token, and the TryParse in ParsePrimary rejects it.
                if (char.IsDigit(c) || (c == '.' && i + 1 < _text.Length && char.IsDigit(_text[i + 1])))
                {
                    while (i < _text.Length && (char.IsDigit(_text[i]) || _text[i] == '.'))
                        i++;
                    // An exponent, as invariant ToString writes small values: 1E-05.
                    int e = i < _text.Length && (_text[i] == 'E' || _text[i] == 'e') ? i + 1 : -1;
                    if (e > 0 && e < _text.Length && (_text[e] == '+' || _text[e] == '-'))
                        e++;
                    // The exponent is taken only when digits follow. "1E5" is one token, while
                    // "1EX" becomes the number "1" and the name "EX".
                    if (e > 0 && e < _text.Length && char.IsDigit(_text[e]))
                    {
                        i = e;
                        while (i < _text.Length && char.IsDigit(_text[i]))
                            i++;
                    }
                    token.Kind = TokenKind.Number;
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    while (i < _text.Length && (char.IsLetterOrDigit(_text[i]) || _text[i] == '_'))
                        i++;
                    token.Kind = TokenKind.Name;
                }
                else
                {
                    var symbol = Array.Find(Symbols, s => string.CompareOrdinal(_text, i, s, 0, s.Length) == 0);
                    if (symbol == null)
                        throw new ScriptException("Unknown character '" + c + "'", line, i - lineStart + 1);
                    i += symbol.Length;
                    token.Kind = TokenKind.Symbol;
                }
                // Text keeps the written case. Case is ignored later by IsKeyword and the
                // upper-casing of names.
                token.Text = _text.Substring(start, i - start);
            }
        }

        private Token Next()
        {
            return _tokens[_index++];
        }

        private bool IsKeyword(string keyword)
        {
            return Peek.Kind == TokenKind.Name && Peek.Text.Equals(keyword, StringComparison.OrdinalIgnoreCase);
        }

        private bool IsSymbol(params string[] symbols)
        {
            return Peek.Kind == TokenKind.Symbol && Array.IndexOf(symbols, Peek.Text) >= 0;
        }

        private Token Expect(string symbol)
        {
            if (!IsSymbol(symbol))
                throw Error("Expected '" + symbol + "' but found " + Peek, Peek);
            return Next();
        }

        /// <summary>
        /// Call this only after all of the node's tokens are consumed. The span ends at the last
        /// token taken, _tokens[_index - 1].
        /// </summary>
        private T Finish<T>(T node, Token first) where T : Node
        {
            var last = _tokens[_index - 1];
            node.Line = first.Line;
            node.Column = first.Column;
            node.Text = _text.Substring(first.Position, last.Position + last.Text.Length - first.Position);
            return node;
        }

        private Node Binary(Token first, string op, Node left, Node right)
        {
            return Finish(new BinaryNode { Op = op, Left = left, Right = right }, first);
        }

        /// <summary>
        /// The loop makes OR left-associative: "A OR B OR C" is (A OR B) OR C. Each outer node
        /// reuses the chain's first token, so its Text covers the whole chain.
        /// </summary>
        private Node ParseOr()
        {
            var first = Peek;
            var node = ParseAnd();
            while (IsKeyword("OR"))
            {
                Next();
                node = Binary(first, "OR", node, ParseAnd());
            }
            return node;
        }

        private Node ParseAnd()
        {
            var first = Peek;
            var node = ParseNot();
            while (IsKeyword("AND"))
            {
                Next();
                node = Binary(first, "AND", node, ParseNot());
            }
            return node;
        }

        /// <summary>
        /// NOT binds looser than comparisons, so "NOT A &gt; B" is NOT (A &gt; B). Recursion allows
        /// "NOT NOT A".
        /// </summary>
        private Node ParseNot()
        {
            var first = Peek;
            if (!IsKeyword("NOT"))
                return ParseComparison();
            Next();
            return Finish(new UnaryNode { Op = "NOT", Operand = ParseNot() }, first);
        }

        /// <summary>
        /// Only one comparison is read. In "A &lt; B &lt; C", the second '&lt;' is left over, and
        /// Parse reports it as unexpected.
        /// </summary>
        private Node ParseComparison()
        {
            var first = Peek;
            var node = ParseAdditive();
            if (!IsSymbol("=", "==", "!=", "<>", "<", ">", "<=", ">="))
                return node;
            var op = Next().Text;
            op = op == "==" ? "=" : op == "<>" ? "!=" : op;
            return Binary(first, op, node, ParseAdditive());
        }

        private Node ParseAdditive()
        {
            var first = Peek;
            var node = ParseMultiplicative();
            while (IsSymbol("+", "-"))
            {
                var op = Next().Text;
                node = Binary(first, op, node, ParseMultiplicative());
            }
            return node;
        }

        private Node ParseMultiplicative()
        {
            var first = Peek;
            var node = ParseUnary();
            while (IsSymbol("*", "/"))
            {
                var op = Next().Text;
                node = Binary(first, op, node, ParseUnary());
            }
            return node;
        }

        /// <summary>
        /// Recursion allows repeated minus, so "--5" is -(-5).
        /// </summary>
        private Node ParseUnary()
        {
            var first = Peek;
            if (!IsSymbol("-"))
                return ParsePrimary();
            Next();
            return Finish(new UnaryNode { Op = "-", Operand = ParseUnary() }, first);
        }

        private Node ParsePrimary()
        {
            var first = Peek;
            if (first.Kind == TokenKind.Number)
            {
                Next();
                double value;
                if (!double.TryParse(first.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                    throw Error("Bad number " + first, first);
                return Finish(new NumberNode { Value = value }, first);
            }
            if (IsSymbol("("))
            {
                Next();
                var inner = ParseOr();
                Expect(")");
                // The inner node is returned unchanged, keeping its own position and text without
                // the brackets.
                return inner;
            }
            if (first.Kind != TokenKind.Name)
                throw Error("Unexpected " + first, first);

            Next();
            // Names are upper-cased invariantly, so "close" and "Close" both become CLOSE.
            var name = first.Text.ToUpperInvariant();
            // A name becomes a call only when "(" directly follows it as the next token. Otherwise
            // it is a bare name.
            if (!IsSymbol("("))
                return Finish(new NameNode { Name = name }, first);
            Next();
            // The "(" is already consumed here, and ParseTime reads the rest, including ")".
            if (name == "TIME")
                return ParseTime(first);

            var call = new CallNode { Name = name };
            // An empty first argument is the chart's symbol, which the wizard writes for an
            // indicator of the chart's own bars ("PARABOLICSAR(,0.02,0.2)"): it is skipped.
            if (IsSymbol(","))
                Next();
            // "F()" gives no arguments. "F(,)" also gives none, because the leading comma is
            // skipped first.
            if (!IsSymbol(")"))
            {
                call.Args.Add(ParseOr());
                while (IsSymbol(","))
                {
                    Next();
                    call.Args.Add(ParseOr());
                }
            }
            Expect(")");
            return Finish(call, first);
        }

        /// <summary>
        /// TIME(14:05) is 845 minutes after midnight.
        /// </summary>
        private Node ParseTime(Token first)
        {
            var hours = Peek;
            if (hours.Kind != TokenKind.Number)
                throw Error("Expected hours in TIME(hh:mm) but found " + hours, hours);
            Next();
            Expect(":");
            var minutes = Peek;
            if (minutes.Kind != TokenKind.Number)
                throw Error("Expected minutes in TIME(hh:mm) but found " + minutes, minutes);
            Next();
            Expect(")");
            int h, m;
            // NumberStyles.None rejects signs, decimal points and exponents, so TIME(9.5:00) is
            // reported as bad hours. Hours must be 0 to 23 and minutes 0 to 59.
            if (!int.TryParse(hours.Text, NumberStyles.None, CultureInfo.InvariantCulture, out h) || h > 23)
                throw Error("Bad hours " + hours, hours);
            if (!int.TryParse(minutes.Text, NumberStyles.None, CultureInfo.InvariantCulture, out m) || m > 59)
                throw Error("Bad minutes " + minutes, minutes);
            // For example, TIME(9:30) gives 9 * 60 + 30 = 570.
            return Finish(new TimeNode { Minutes = h * 60 + m }, first);
        }
    }
}
