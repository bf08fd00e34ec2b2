using System.Collections.Generic;
using System.Linq;

namespace LORRIRIA.Helpers
{
    public static class CurrencyHelper
    {
        /// <summary>
        /// The stock symbols of the stock feed; the feed refills it when it loads its symbol list.
        /// </summary>
        public static List<string> StocksList = new List<string>();

        /// <summary>
        /// Tells whether two spellings name the same instrument. Case and any character that is
        /// not a letter or digit are ignored ("EUR/USD" equals "eurusd"). When both names have at
        /// least six such characters only the first six count, so a broker suffix does not matter
        /// ("EURUSD" equals "EURUSDpro"); shorter names (stocks) must match whole.
        /// </summary>
        public static bool AreSymbolsEqual(this string symbol1, string symbol2)
        {
            if (symbol1 == null || symbol2 == null)
                return false;
            var s1 = Normalize(symbol1);
            var s2 = Normalize(symbol2);
            if (s1.Length >= 6 && s2.Length >= 6)
                return s1.Substring(0, 6) == s2.Substring(0, 6);
            return s1 == s2;
        }

        /// <summary>
        /// The first three letters of a currency pair ("EUR" for "EUR/USD").
        /// </summary>
        internal static string BaseCurrency(string symbol)
        {
            var s = Normalize(symbol);
            return s.Length >= 6 ? s.Substring(0, 3) : string.Empty;
        }

        /// <summary>
        /// The second three letters of a currency pair ("USD" for "EUR/USD").
        /// </summary>
        internal static string QuoteCurrency(string symbol)
        {
            var s = Normalize(symbol);
            return s.Length >= 6 ? s.Substring(3, 3) : string.Empty;
        }

        static string Normalize(string symbol)
        {
            return new string(symbol.Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();
        }
    }
}
