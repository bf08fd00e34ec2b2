/*
 * Holds the static reference tables the ActTrader connector works from: which symbols may be
 * offered, the chart time frames it supports, the numeric id for each symbol name, and each
 * symbol's pip size. AllowedSymbols joins the forex and crypto lists. SymbolIdByName turns a name
 * into its id text by searching ActTraderSymbolsIds. All tables are keyed by the same
 * slash-separated name strings, so a symbol added to one table must be spelled exactly the same
 * way in the others to be found there.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LORRIRIA.Interfaces;

namespace LORRIRIA.ActTrader
{
    /// <summary>
    /// Every member is static and the collection fields are public and writable, so a change made
    /// through any of them is seen by every caller in the process.
    /// </summary>
    static class ActTraderHelper
    {
        #region All Symbols

        /// <summary>
        /// Builds a new list on each read, forex names first and then crypto, so a caller can
        /// change the result without touching the two source lists. Reading it inside a loop
        /// repeats the copy each time. Every name it yields has an entry in both
        /// ActTraderSymbolsIds and SymbolsPipSize.
        /// </summary>
        public static List<string> AllowedSymbols
        {
            get { return AllowedForexSymbols.Concat(AllowedCryptoSymbols).ToList(); }
        }

        /// <summary>
        /// Scans ActTraderSymbolsIds in list order with an exact, case-sensitive string match and
        /// returns the first hit's id as text. For example, "GBP/USD" gives "2" and "BTC/USD" gives
        /// "6235". An unknown name, a different spelling such as "eur/usd", or null yields
        /// string.Empty rather than an exception, so callers must check for the empty result.
        /// </summary>
        public static string SymbolIdByName(string SymbolName)
        {
            // FirstOrDefault returns null when no tuple matches, because Tuple is a reference
            // type; that null is the not-found signal tested on the next line.
            var result = ActTraderSymbolsIds.FirstOrDefault(e => e.Item1 == SymbolName);
            // Formatting with InvariantCulture means the id text does not depend on the current
            // thread culture.
            return result == null ? string.Empty : result.Item2.ToString(CultureInfo.InvariantCulture);

        }

        #endregion

        #region TimeFrames

        /// <summary>
        /// Chart periods offered: 1, 5, 15 and 30 minutes; 1, 2, 4 and 8 hours; one day; one week;
        /// one month. HistoryRequestParams requests the 2, 4 and 8 hour entries as 1-hour bars and
        /// flags them for merging, so adding a period here also needs matching handling there.
        /// </summary>
        public static List<TimeFrame> SupportedTimeFrames = new List<TimeFrame>
        {
            new TimeFrame(1,EPeriodicity.Minute),
            new TimeFrame(5,EPeriodicity.Minute),
            new TimeFrame(15,EPeriodicity.Minute),
            new TimeFrame(30,EPeriodicity.Minute),
            new TimeFrame(1,EPeriodicity.Hour),
            new TimeFrame(2,EPeriodicity.Hour),
            new TimeFrame(4,EPeriodicity.Hour),
            new TimeFrame(8,EPeriodicity.Hour),
            new TimeFrame(1,EPeriodicity.Day),
            new TimeFrame(1,EPeriodicity.Week),
            new TimeFrame(1,EPeriodicity.Month)
        };

        #endregion

        #region Symbols

        /// <summary>
        /// Non-crypto names that AllowedSymbols returns first. Each has an id in
        /// ActTraderSymbolsIds and a key in SymbolsPipSize, so an indexer lookup on that dictionary
        /// does not throw for them. A name added here without matching entries gets an empty id
        /// from SymbolIdByName.
        /// </summary>
        public static List<string> AllowedForexSymbols = new List<string>
        {
            "EUR/USD",
            "GBP/USD",
            "USD/JPY",
            "USD/CHF",
            "EUR/GBP",
            "EUR/JPY",
            "GBP/JPY",
            "AUD/USD",
            "AUD/CAD",
            "AUD/CHF",
            "AUD/JPY",
            "NZD/USD",
            "AUD/NZD",
            "CAD/CHF",
            "CAD/JPY",
            "CHF/JPY",
            "EUR/AUD",
            "EUR/CAD",
            "EUR/CHF",
            "EUR/NOK",
            "EUR/NZD",
            "GBP/AUD",
            "GBP/CAD",
            "GBP/CHF",
            "GBP/NZD",
            "NZD/CAD",
            "NZD/CHF",
            "NZD/JPY",
            "USD/MXN",
            "USD/ZAR",
            "ZAR/JPY",
            "XAU/USD",
            "XAG/USD",
            "USOIL",
            "USDOLLAR",
            "USD/NOK",
            "USD/CAD"

        };

        /// <summary>
        /// Crypto names that AllowedSymbols appends after the forex list. ActTraderSymbolsIds and
        /// SymbolsPipSize also hold many crosses, such as "ETH/BTC", that are absent here. Those
        /// names still resolve to an id but are not offered through AllowedSymbols.
        /// </summary>
        public static List<string> AllowedCryptoSymbols = new List<string>
        {

            "XRP/USD",
            "DASH/USD",
            "ETH/USD",
            "BTC/USD",
            "BCH/USD",
            "ZEC/USD",
            "BTC/EUR",
            "LTC/USD"

        };

        #endregion

        /// <summary>
        /// Pairs each symbol name with its numeric id. Entries are not in id order and the ids have
        /// gaps, so nothing may rely on position or on arithmetic between ids; only the name-to-id
        /// pairing matters. Because this is a list rather than a dictionary, each lookup is a
        /// linear scan, and a duplicated name would not be rejected: SymbolIdByName would return
        /// the first entry and the later one would never be reached.
        /// </summary>
        public static List<Tuple<string, int>> ActTraderSymbolsIds = new List<Tuple<string, int>>
        {
            new Tuple<string, int>("EUR/USD", 1),
            new Tuple<string, int>("GBP/USD", 2),
            new Tuple<string, int>("USD/JPY", 3),
            new Tuple<string, int>("USD/CHF", 4),
            new Tuple<string, int>("EUR/GBP", 5),
            new Tuple<string, int>("EUR/JPY", 6),
            new Tuple<string, int>("GBP/JPY", 7),
            new Tuple<string, int>("AUD/USD", 21),
            new Tuple<string, int>("AUD/CAD", 23),
            new Tuple<string, int>("AUD/CHF", 26),
            new Tuple<string, int>("AUD/JPY", 27),
            new Tuple<string, int>("NZD/USD", 28),
            new Tuple<string, int>("AUD/NZD", 29),
            new Tuple<string, int>("CAD/CHF", 30),
            new Tuple<string, int>("CAD/JPY", 31),
            new Tuple<string, int>("CHF/JPY", 32),
            new Tuple<string, int>("EUR/AUD", 33),
            new Tuple<string, int>("EUR/CAD", 34),
            new Tuple<string, int>("EUR/CHF", 35),
            new Tuple<string, int>("EUR/NOK", 38),
            new Tuple<string, int>("EUR/NZD", 39),
            new Tuple<string, int>("GBP/AUD", 40),
            new Tuple<string, int>("GBP/CAD", 41),
            new Tuple<string, int>("GBP/CHF", 42),
            new Tuple<string, int>("GBP/NZD", 44),
            new Tuple<string, int>("NZD/CAD", 45),
            new Tuple<string, int>("NZD/CHF", 46),
            new Tuple<string, int>("NZD/JPY", 47),
            new Tuple<string, int>("USD/MXN", 49),
            new Tuple<string, int>("USD/ZAR", 50),
            new Tuple<string, int>("ZAR/JPY", 51),
            new Tuple<string, int>("XAU/USD", 52),
            new Tuple<string, int>("XAG/USD", 53),
            new Tuple<string, int>("USOIL", 57),
            new Tuple<string, int>("USDOLLAR", 58),
            new Tuple<string, int>("USD/NOK", 62),
            new Tuple<string, int>("USD/CAD", 63),
            new Tuple<string, int>("XRP/USD", 325),
            new Tuple<string, int>("DASH/USD", 282),
            new Tuple<string, int>("ETH/USD", 288),
            new Tuple<string, int>("BTC/USD", 6235),
            new Tuple<string, int>("BTC/GBP", 6238),
            new Tuple<string, int>("BTC/AUD", 6241),
            new Tuple<string, int>("BCH/GBP", 6246),
            new Tuple<string, int>("BCH/AUD", 6249),
            new Tuple<string, int>("BCH/ETH", 6252),
            new Tuple<string, int>("LTC/CHF", 6255),
            new Tuple<string, int>("LTC/CAD", 6258),
            new Tuple<string, int>("LTC/BTC", 6261),
            new Tuple<string, int>("LTC/DASH", 6264),
            new Tuple<string, int>("ETH/EUR", 6321),
            new Tuple<string, int>("ETH/CHF", 6322),
            new Tuple<string, int>("ETH/CAD", 6325),
            new Tuple<string, int>("ETH/BTC", 6328),
            new Tuple<string, int>("DASH/GBP", 6332),
            new Tuple<string, int>("DASH/AUD", 6335),
            new Tuple<string, int>("DASH/BCH", 6338),
            new Tuple<string, int>("ZEC/EUR", 6341),
            new Tuple<string, int>("ZEC/JPY", 6344),
            new Tuple<string, int>("ZEC/NZD", 6347),
            new Tuple<string, int>("ZEC/LTC", 6350),
            new Tuple<string, int>("XRP/EUR", 6354),
            new Tuple<string, int>("XRP/GBP", 6357),
            new Tuple<string, int>("XRP/NZD", 6360),
            new Tuple<string, int>("XRP/LTC", 6363),
            new Tuple<string, int>("XRP/DASH", 6366),
            new Tuple<string, int>("BTC/CHF", 6237),
            new Tuple<string, int>("BTC/CAD", 6240),
            new Tuple<string, int>("BCH/USD", 6243),
            new Tuple<string, int>("BCH/CHF", 6245),
            new Tuple<string, int>("BCH/CAD", 6248),
            new Tuple<string, int>("BCH/BTC", 6251),
            new Tuple<string, int>("LTC/EUR", 6254),
            new Tuple<string, int>("LTC/JPY", 6257),
            new Tuple<string, int>("LTC/NZD", 6260),
            new Tuple<string, int>("LTC/ETH", 6263),
            new Tuple<string, int>("ETH/JPY", 6324),
            new Tuple<string, int>("ETH/NZD", 6327),
            new Tuple<string, int>("DASH/CHF", 6331),
            new Tuple<string, int>("DASH/CAD", 6334),
            new Tuple<string, int>("DASH/BTC", 6337),
            new Tuple<string, int>("DASH/ETH", 6339),
            new Tuple<string, int>("ZEC/USD", 6340),
            new Tuple<string, int>("ZEC/CHF", 6342),
            new Tuple<string, int>("ZEC/GBP", 6343),
            new Tuple<string, int>("ZEC/CAD", 6345),
            new Tuple<string, int>("ZEC/AUD", 6346),
            new Tuple<string, int>("ZEC/BTC", 6348),
            new Tuple<string, int>("ZEC/BCH", 6349),
            new Tuple<string, int>("ZEC/ETH", 6351),
            new Tuple<string, int>("ZEC/DASH", 6352),
            new Tuple<string, int>("XRP/CHF", 6355),
            new Tuple<string, int>("XRP/JPY", 6356),
            new Tuple<string, int>("XRP/CAD", 6358),
            new Tuple<string, int>("XRP/AUD", 6359),
            new Tuple<string, int>("BTC/EUR", 6236),
            new Tuple<string, int>("BTC/JPY", 6239),
            new Tuple<string, int>("BTC/NZD", 6242),
            new Tuple<string, int>("BCH/EUR", 6244),
            new Tuple<string, int>("BCH/JPY", 6247),
            new Tuple<string, int>("BCH/NZD", 6250),
            new Tuple<string, int>("LTC/USD", 6253),
            new Tuple<string, int>("LTC/GBP", 6256),
            new Tuple<string, int>("LTC/AUD", 6259),
            new Tuple<string, int>("LTC/BCH", 6262),
            new Tuple<string, int>("ETH/GBP", 6323),
            new Tuple<string, int>("ETH/AUD", 6326),
            new Tuple<string, int>("DASH/EUR", 6330),
            new Tuple<string, int>("DASH/JPY", 6333),
            new Tuple<string, int>("DASH/NZD", 6336),
            new Tuple<string, int>("XRP/BTC", 6361),
            new Tuple<string, int>("XRP/BCH", 6362),
            new Tuple<string, int>("XRP/ETH", 6364),
            new Tuple<string, int>("XRP/ZEC", 6365)
        };

        /// <summary>
        /// Pip size per symbol name. JPY-quoted forex pairs use 0.01 and the other currency pairs
        /// 0.0001. XAU/USD and USOIL use 0.1, XAG/USD 0.01 and USDOLLAR 1. XRP pairs, and every
        /// crypto-against-crypto pair except BCH/ETH, use 1E-06; the remaining crypto pairs use
        /// 0.01. As a worked number, 25 pips is a 0.0025 move on EUR/USD but a 0.25 move on
        /// USD/JPY. CHF/NOK appears only here and has no id in ActTraderSymbolsIds.
        /// </summary>
        public static Dictionary<string, double> SymbolsPipSize = new Dictionary<string, double>()
        {
            {"AUD/CAD", 0.0001},
            {"AUD/JPY", 0.01},
            {"AUD/CHF", 0.0001},
            {"AUD/NZD", 0.0001},
            {"AUD/USD", 0.0001},
            {"CAD/CHF", 0.0001},
            {"CAD/JPY", 0.01},
            {"CHF/JPY", 0.01},
            {"CHF/NOK", 0.0001},
            {"EUR/AUD", 0.0001},
            {"EUR/CAD", 0.0001},
            {"EUR/CHF", 0.0001},
            {"EUR/GBP", 0.0001},
            {"EUR/JPY", 0.01},
            {"EUR/NOK", 0.0001},
            {"EUR/NZD", 0.0001},
            {"EUR/USD", 0.0001},
            {"GBP/AUD", 0.0001},
            {"GBP/CAD", 0.0001},
            {"GBP/CHF", 0.0001},
            {"GBP/JPY", 0.01},
            {"GBP/NZD", 0.0001},
            {"GBP/USD", 0.0001},
            {"NZD/CAD", 0.0001},
            {"NZD/CHF", 0.0001},
            {"NZD/JPY", 0.01},
            {"NZD/USD", 0.0001},
            {"USD/CAD", 0.0001},
            {"USD/CHF", 0.0001},
            {"USD/JPY", 0.01},
            {"USDOLLAR", 1},
            {"USOIL", 0.1},
            {"USD/MXN", 0.0001},
            {"USD/NOK", 0.0001},
            {"USD/ZAR", 0.0001},
            {"XAU/USD", 0.1},
            {"XAG/USD", 0.01},
            {"ZAR/JPY", 0.01},
            {"XRP/USD", 1E-06},
            {"DASH/USD", 0.01},
            {"ETH/USD", 0.01},
            {"BTC/USD", 0.01},
            {"BTC/GBP", 0.01},
            {"BTC/AUD", 0.01},
            {"BCH/GBP", 0.01},
            {"BCH/AUD", 0.01},
            {"BCH/ETH", 0.01},
            {"LTC/CHF", 0.01},
            {"LTC/CAD", 0.01},
            {"LTC/BTC", 1E-06},
            {"LTC/DASH", 1E-06},
            {"ETH/EUR", 0.01},
            {"ETH/CHF", 0.01},
            {"ETH/CAD", 0.01},
            {"ETH/BTC", 1E-06},
            {"DASH/GBP", 0.01},
            {"DASH/AUD", 0.01},
            {"DASH/BCH", 1E-06},
            {"ZEC/EUR", 0.01},
            {"ZEC/JPY", 0.01},
            {"ZEC/NZD", 0.01},
            {"ZEC/LTC", 1E-06},
            {"XRP/EUR", 1E-06},
            {"XRP/GBP", 1E-06},
            {"XRP/NZD", 1E-06},
            {"XRP/LTC", 1E-06},
            {"XRP/DASH", 1E-06},
            {"BTC/CHF", 0.01},
            {"BTC/CAD", 0.01},
            {"BCH/USD", 0.01},
            {"BCH/CHF", 0.01},
            {"BCH/CAD", 0.01},
            {"BCH/BTC", 1E-06},
            {"LTC/EUR", 0.01},
            {"LTC/JPY", 0.01},
            {"LTC/NZD", 0.01},
            {"LTC/ETH", 1E-06},
            {"ETH/JPY", 0.01},
            {"ETH/NZD", 0.01},
            {"DASH/CHF", 0.01},
            {"DASH/CAD", 0.01},
            {"DASH/BTC", 1E-06},
            {"DASH/ETH", 1E-06},
            {"ZEC/USD", 0.01},
            {"ZEC/CHF", 0.01},
            {"ZEC/GBP", 0.01},
            {"ZEC/CAD", 0.01},
            {"ZEC/AUD", 0.01},
            {"ZEC/BTC", 1E-06},
            {"ZEC/BCH", 1E-06},
            {"ZEC/ETH", 1E-06},
            {"ZEC/DASH", 1E-06},
            {"XRP/CHF", 1E-06},
            {"XRP/JPY", 1E-06},
            {"XRP/CAD", 1E-06},
            {"XRP/AUD", 1E-06},
            {"BTC/EUR", 0.01},
            {"BTC/JPY", 0.01},
            {"BTC/NZD", 0.01},
            {"BCH/EUR", 0.01},
            {"BCH/JPY", 0.01},
            {"BCH/NZD", 0.01},
            {"LTC/USD", 0.01},
            {"LTC/GBP", 0.01},
            {"LTC/AUD", 0.01},
            {"LTC/BCH", 1E-06},
            {"ETH/GBP", 0.01},
            {"ETH/AUD", 0.01},
            {"DASH/EUR", 0.01},
            {"DASH/JPY", 0.01},
            {"DASH/NZD", 0.01},
            {"XRP/BTC", 1E-06},
            {"XRP/BCH", 1E-06},
            {"XRP/ETH", 1E-06},
            {"XRP/ZEC", 1E-06}
        };
    }
}
