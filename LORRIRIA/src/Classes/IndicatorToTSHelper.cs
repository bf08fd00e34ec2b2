/*
 * Maps indicator types to names for trading scripts and for display, and holds fixed lookup tables
 * for them. ConvertToScript and ConvertToName give explicit strings for a few types and fall back
 * to the enum member name for the rest. MAType gives display text for moving-average kinds, and
 * Series lists the output-name parts of indicators that produce several series. AllowedIndicators
 * is a fixed list of indicator types. All members are static, and the tables are public mutable
 * fields, so a change to them is seen program-wide.
 */
using System.Collections.Generic;
using ModulusFE;

namespace LORRIRIA.Classes
{
    public static class IndicatorToTSHelper
    {
        /// <summary>
        /// RSquared, Slope, Forecast, Intercept, MedianPrice and both rate-of-change cases return
        /// the same text that the enum's ToString would. The real differences are
        /// StochasticOscillator giving "SO", StochasticMemementum giving "SMI" and Directional
        /// giving an empty string.
        /// </summary>
        public static string ConvertToScript(IndicatorType type)
        {
            switch (type)
            {
                case IndicatorType.RSquared:
                    return "RSquared";
                case IndicatorType.Slope:
                    return "Slope";
                case IndicatorType.Forecast:
                    return "Forecast";
                case IndicatorType.Intercept:
                    return "Intercept";

                case IndicatorType.StochasticOscillator:
                    return "SO";

                case IndicatorType.StochasticMemementum:
                    return "SMI";

                case IndicatorType.MedianPrice:
                    return "MedianPrice";

                case IndicatorType.PriceRateOfChange:
                    return "PriceRateOfChange";

                case IndicatorType.VolumeRateOfChange:
                    return "VolumeRateOfChange";

                // Directional maps to an empty string here and in ConvertToName, while every other
                // case yields non-empty text.
                case IndicatorType.Directional:
                    return "";

                default:
                    return type.ToString();
            }
        }

        /// <summary>
        /// Same mapping as ConvertToScript, except that StochasticOscillator returns its full name.
        /// StochasticMemementum has no case here, so it falls to the default and returns
        /// "StochasticMemementum".
        /// </summary>
        public static string ConvertToName(IndicatorType type)
        {
            switch (type)
            {
                case IndicatorType.RSquared:
                    return "RSquared";
                case IndicatorType.Slope:
                    return "Slope";
                case IndicatorType.Forecast:
                    return "Forecast";
                case IndicatorType.Intercept:
                    return "Intercept";

                case IndicatorType.StochasticOscillator:
                    return "StochasticOscillator";

                case IndicatorType.MedianPrice:
                    return "MedianPrice";

                case IndicatorType.PriceRateOfChange:
                    return "PriceRateOfChange";
                case IndicatorType.VolumeRateOfChange:
                    return "VolumeRateOfChange";
                case IndicatorType.Directional:
                    return "";

                default:
                    return type.ToString();
            }
        }

        /// <summary>
        /// Same pairs as the moving-average table in IndicatorPropertyEditor. Wilder is in
        /// AllowedIndicators but has no entry here, so looking it up with the indexer would throw
        /// KeyNotFoundException.
        /// </summary>
        public static Dictionary<IndicatorType, string> MAType = new Dictionary<IndicatorType, string>()
        {
            {IndicatorType.Simple, "SIMPLE"},
            {IndicatorType.Exponential, "EXPONENTIAL"},
            {IndicatorType.Triangluar, "TRIANGULAR"},
            {IndicatorType.TimeSeries, "TIME_SERIES"},
            {IndicatorType.Variable, "VARIABLE"},
            {IndicatorType.Weighted, "WEIGHTED"},
            {IndicatorType.Volatility, "VOLATILITY"}
        };

        /// <summary>
        /// Ordered output-name parts for indicators with several output series. An empty string is
        /// an entry for some of them; Keltner, for example, lists "", "Top" and "Bottom", three
        /// outputs. Types not listed have no entry, so callers need TryGetValue or ContainsKey
        /// rather than the indexer.
        /// </summary>
        public static Dictionary<IndicatorType, List<string>> Series = new Dictionary<IndicatorType, List<string>>()
        {
            {
                IndicatorType.Bollinger,
                new List<string>() {"Top", "Middle", "Bottom"}
            },
            {IndicatorType.MovingAverageEnvelope, new List<string>() {"Up","Down"}},
            {IndicatorType.SineWaveWeightedMA, new List<string>() {"Up","Down"}},
            {IndicatorType.StochasticSlow, new List<string>() {"","D","DSlow"}},
            {IndicatorType.SwingIndex, new List<string>() {"Long","Short"}},
            {IndicatorType.Directional, new List<string>() {"DX","DIP","DIN","ADX","ADXR","TRSUM"}},
            {IndicatorType.Fractal, new List<string>() {"Low","High"}},
            {IndicatorType.Keltner, new List<string>() {"","Top","Bottom"}},
            {IndicatorType.Ichimoku, new List<string>() {"", "BL", "LSA", "LSP", "LS"}},
            {IndicatorType.StarcBands, new List<string>() {"Top","Bottom","Median"}},
            {IndicatorType.StarcBands_12_3, new List<string>() {"","Bottom"}},
            {IndicatorType.MovingAverageConvergenceDivergence, new List<string>() {"","Signal"}},
            {IndicatorType.TTMSession, new List<string>() {"Bottom", "Top"}},
            {IndicatorType.TTMTrend, new List<string>() {"Top", "Bottom"}},
            {IndicatorType.SimilarityIndex, new List<string>() {"","Low"}},
            {IndicatorType.StochasticMemementum, new List<string>() {"D","K"}},
            {IndicatorType.StochasticOscillator, new List<string>() {"PD","PK"}}
        };

        /// <summary>
        /// Includes the plain moving-average kinds, Wilder, and multi-output types such as
        /// Bollinger and Directional that also have entries in Series.
        /// </summary>
        public static List<IndicatorType> AllowedIndicators = new List<IndicatorType>()
        {
            IndicatorType.Forecast,
            IndicatorType.Intercept,
            IndicatorType.RSquared,
            IndicatorType.Slope,
            IndicatorType.Simple,
            IndicatorType.Exponential,
            IndicatorType.TimeSeries,
            IndicatorType.Variable,
            IndicatorType.Triangluar,
            IndicatorType.Weighted,
            IndicatorType.Wilder,
            IndicatorType.Volatility,
            IndicatorType.Bollinger,
            IndicatorType.StarcBands,
            IndicatorType.TTMSession,
            IndicatorType.TTMTrend,
            IndicatorType.ChandeMomentumOscillator,
            IndicatorType.MomentumOscillator,
            IndicatorType.TRIX,
            IndicatorType.VerticalHorizontalFilter,
            IndicatorType.WilliamsPerOfR,
            IndicatorType.AccumulationDistribution,
            IndicatorType.VolumeOscillator,
            IndicatorType.ChaikinVolatility,
            IndicatorType.PriceOscillator,
            IndicatorType.EaseOfMovement,
            IndicatorType.DetrendedOscillator,
            IndicatorType.PrimeNumberOscillator,
            IndicatorType.TrueRange,
            IndicatorType.FractalChaosOscillator,
            IndicatorType.RainbowOscillator,
            IndicatorType.ParabolicSAR,
            IndicatorType.MovingAverageConvergenceDivergence,
            IndicatorType.Directional,
            IndicatorType.MovingAverageEnvelope,
            IndicatorType.ChandeMomentumOscillator,
            IndicatorType.StochasticOscillator,
            IndicatorType.ChaikinMoneyFlow,
            IndicatorType.MoneyFlowIndex,
            IndicatorType.MassIndex,
            IndicatorType.HistoricalVolatility,
            IndicatorType.RelativeStrengthIndex,
            IndicatorType.ComparativeRelativeStrength,
            IndicatorType.PriceVolumeTrend,
            IndicatorType.PositiveVolumeIndex,
            IndicatorType.NegativeVolumeIndex,
            IndicatorType.PerformanceIndex,
            IndicatorType.OnBalanceVolume,
            IndicatorType.CCI,
            IndicatorType.TradeVolumeIndex,
            IndicatorType.AccumulativeSwingIndex,
            IndicatorType.StochasticMemementum,
            IndicatorType.BandPass,
            IndicatorType.StochasticSlow,
            IndicatorType.SineWaveWeightedMA,
            IndicatorType.SwingIndex,
            IndicatorType.SlowStochasticMemementum,
            IndicatorType.TTMDivergence,
            IndicatorType.TTMScalper,
            IndicatorType.TTMSqueeze,
            IndicatorType.KDJ
        };
    }
}
