/*
 * Supplies default per-series settings and horizontal reference lines for indicators, keyed by
 * IndicatorType. GetDefinedSeries looks up a type's series names in Series and builds one
 * SeriesProperty per name with shared defaults. It then applies per-type adjustments in a first
 * switch, and in a second switch opens every editor for types not on its exclusion list.
 * GetDefinedLines returns reference levels only for types found in IndicatorWithLines. Both
 * collections are public, static and not readonly, so run-time changes to them affect every later
 * call.
 */
using ModulusFE;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using LORRIRIA.Helpers;

namespace LORRIRIA.Indicators
{
    public static class SeriesDefinition
    {
        /// <summary>
        /// Series names per indicator type. The position of each name becomes the index of its
        /// SeriesProperty, and the index-based adjustments in GetDefinedSeries depend on it, so
        /// inserting or reordering names changes which series gets which colour or flag. An empty
        /// string fills a slot like any other name. Types absent from this map fall back to a
        /// single unnamed series.
        /// </summary>
        public static Dictionary<IndicatorType, List<string>> Series = new Dictionary<IndicatorType, List<string>>
        {
            { IndicatorType.DoubleExponentialMA, new List<string>{ "Value", string.Empty, "Average Of Value" } },
            { IndicatorType.Inertia, new List<string>{ string.Empty, "Difference Series", "Inertia Series" } },
            { IndicatorType.LinearRegIntercept, new List<string>{ string.Empty, "Linear Regress Intercept Series" } },
            { IndicatorType.LinearReg, new List<string>{ string.Empty, "Linear Regression Series", "Linear Trendline Series" } },
            { IndicatorType.MovingAverageADDS, new List<string>{ string.Empty, "Moving Average Series" } },
            { IndicatorType.MovingAverage, new List<string>{ string.Empty, "Moving Average Series" } },
            { IndicatorType.Typical, new List<string>{ string.Empty, "Typical", "Selected Value" } },
            { IndicatorType.Price, new List<string>{ string.Empty, "Price" } },
            { IndicatorType.WeightedClose, new List<string>{ string.Empty, "Weighted Close", "Selected Value" } },
			{ IndicatorType.AccumDistribution, new List<string>{ string.Empty,"ADOSC","Money Flow Multiplier","Money Flow Volume", "Accumulation/Distribution"} },
            { IndicatorType.TriangularMA, new List<string>{ string.Empty, "Average" } },
            { IndicatorType.MedianPrice, new List<string>{ string.Empty, "Median Price" } },
			{ IndicatorType.BarMomentum, new List<string>{ string.Empty, "Bar Momentum"} },
            { IndicatorType.Median, new List<string>{ string.Empty, "Median" } },
            { IndicatorType.FourPrice, new List<string>{ string.Empty, "Four Price" } },
            { IndicatorType.PriceOscillator, new List<string>{ string.Empty, "Price Oscillator" } },
            { IndicatorType.HighestValue, new List<string>{ string.Empty, "Highest" } },
            { IndicatorType.LowestValue, new List<string>{ string.Empty, "Lowest" } },
            { IndicatorType.DirectionalSys, new List<string>{ string.Empty, "+DI Line", "-DI Line", "DI Line", "0", "100", "50" } },
            { IndicatorType.ROCBands, new List<string>{ string.Empty, "ROC High Series", "ROC Low Series" } },
            { IndicatorType.PriceROC, new List<string>{ string.Empty, "Price ROC" } },
            { IndicatorType.PriceChannel, new List<string>{ string.Empty, "Highest", "Lowest" } },
			{ IndicatorType.VolWeightedAvg, new List<string>{ string.Empty, "VWMA" } },
            { IndicatorType.PPOBands, new List<string>{ string.Empty, "PPO High Series", "PPO Low Series", "Signal Line" } },
            { IndicatorType.Performance, new List<string>{ string.Empty, "Performance" } },
			{ IndicatorType.Bollinger, new List<string>{string.Empty, "Middle Line", "Upper Line", "Lower Line"} },
			{ IndicatorType.SineWave, new List<string>{ string.Empty, "Sine Wave" } },
			{ IndicatorType.AroonOsc, new List<string>{ string.Empty, "Moving Average Series", "Aroon+", "Aroon-", "Signal Line" } },
            { IndicatorType.Fractals, new List<string>{ string.Empty, "Midpoints Line"} },
            { IndicatorType.Envelope, new List<string>{ string.Empty, "Moving Average" } },
            { IndicatorType.WilliamsPctR, new List<string>{ string.Empty, "Williams %R line"} },
			{ IndicatorType.BalanceOfPower, new List<string>{ "%K", "%D", "Slow %K Line", "Slow %D", "ma line"} },
            { IndicatorType.TimeSeriesForeCast, new List<string>{ string.Empty, "TS Forecast" } },
            { IndicatorType.LRS, new List<string>{ string.Empty } },
            { IndicatorType.Alligator, new List<string>{ "Teeth", "Lips" } }
        };

        /// <summary>
        /// Types that receive reference lines from GetDefinedLines. Membership is tested with a
        /// linear Contains, so order has no effect. A type missing here gets no lines even if
        /// GetDefinedLines has a case for it.
        /// </summary>
        public static List<IndicatorType> IndicatorWithLines = new List<IndicatorType>
        { 
            IndicatorType.LinearReg, IndicatorType.RegBand, IndicatorType.ROCBands, IndicatorType.MovingAverageADDS, IndicatorType.FinalBar, IndicatorType.PriceROC, IndicatorType.Momentum, 
            IndicatorType.RSI, IndicatorType.RVIBands, IndicatorType.RelativeVigorIndex, IndicatorType.ChaikinOscillator, IndicatorType.Typical, IndicatorType.ForCaster, IndicatorType.StdDev, 
            IndicatorType.StdErr, IndicatorType.VolAvg, IndicatorType.AccumOscillator, IndicatorType.VolOscillator, IndicatorType.VolRateOfChange, IndicatorType.UltimateOscillator,
            IndicatorType.DetrendedOsc, IndicatorType.Mass, IndicatorType.StochKD, IndicatorType.BarMomentum, IndicatorType.MACD, IndicatorType.Aroon,
            IndicatorType.VarianceHistorical, IndicatorType.VarIndOnBalance, IndicatorType.AccOsc, IndicatorType.ExponentialMA,
            IndicatorType.WeightedMA, IndicatorType.TimeSeriesMA, IndicatorType.VariableMA, IndicatorType.VIDYA,
            IndicatorType.WellesWilderSmoothing, IndicatorType.CommodityChannelIndex, IndicatorType.ChandeMomentum, IndicatorType.TRIX, 
            IndicatorType.PriceOscillator, IndicatorType.ParabolicSAR, IndicatorType.TrueRange, IndicatorType.EaseOfMovement,
            IndicatorType.HighestValue, IndicatorType.LowestValue, IndicatorType.LinearReg, IndicatorType.MoneyFlowIndex, IndicatorType.NegativeVolumeIndex,
            IndicatorType.PositiveVolumeIndex, IndicatorType.TradeVolumeIndex, IndicatorType.SwingIndex, IndicatorType.AccumulativeSwingIndex, IndicatorType.VerticalHorizontalFilter,
            IndicatorType.HighMinusLow, IndicatorType.ChaikinVolatility, IndicatorType.PriceVolumeTrend, IndicatorType.WilliamsAccumDistribution, IndicatorType.StochasticMomentum,
            IndicatorType.CycleOscillator, IndicatorType.RateOfChange, IndicatorType.KeyReversal, IndicatorType.VarRatio, IndicatorType.BalanceOfPower
        };

        /// <summary>
        /// Builds the default series list for a type in three passes: create from names, apply
        /// per-type adjustments, then open or keep the editors. The second pass must run after the
        /// first so that excluded types keep the restrictions the first pass set.
        /// </summary>
        public static List<SeriesProperty> GetDefinedSeries(IndicatorType type)
        {
            List<string> seriesNames;
            // Fallback for types without an entry, such as MACD or FastStochastic: one series with
            // an empty name, so index 0 always exists.
            if (!Series.TryGetValue(type, out seriesNames))
            {
                seriesNames = new List<string> { string.Empty };
            }

            // ToList materialises the projection once, so the later switches modify the stored
            // objects rather than fresh ones. Each series also gets its own copy of
            // DrawSeriesTypes, so narrowing one series' options leaves the others and the static
            // list untouched.
            var seriesList = seriesNames.Select(name => new SeriesProperty
            {
                Name = name,
                DisplayName = name,
                Show = true,
                DrawType = IndicatorDrawType.Line,
                Style = LinePattern.Solid,
                Color = Colors.White,
                Thickness = 1,
                SDColor = Colors.CornflowerBlue,
                DemandColor = Colors.CornflowerBlue,
                SupplyColor = Colors.CornflowerBlue,
                ShadeOpacity = 55,
                XAxisPeriod = 0,
                FillAreaOpacity = 55,
                CustomDrawType = SeriesProperty.DrawSeriesTypes.ToList()
            }).ToList();

            // Cases that index without a count guard rely on the name counts above. WilliamsPctR
            // and VolWeightedAvg have two names, while FastStochastic, AccDistOscillator,
            // AccumOscillator and LRS fall back to one, so they touch only index 0.
            switch (type)
            {
                // MACD has no Series entry, so this configures its single unnamed series to draw
                // in its own pane with every editor enabled.
                case IndicatorType.MACD:
                    seriesList.ForEach(sp =>
                    {
                        sp.DrawType = IndicatorDrawType.Line;
                        sp.ShowDrawType = true;
                        sp.ShowDisplayType=true;
                        sp.ShowLineProperty = true;
                        sp.CustomStyle = SeriesProperty.LineStyles.ToList();
                        sp.DisplayType = IndicatorDisplayType.IndependentPane;
                        sp.CustomDisplayType = SeriesProperty.DisplayTypes.ToList();
                    });
                    break;
            // Performance has two series. The first is coloured lime, and both are limited to a
            // single "Line" draw option with the display-type editor hidden. Performance is
            // excluded from the second switch, so these limits survive.
            case IndicatorType.Performance:
                if (seriesList.Count > 0) seriesList[0].Color = Colors.Lime;
                for (var index = 0; index < seriesList.Count; index++)
                {
                    seriesList[index].ShowDisplayType = false;
                    seriesList[index].CustomDrawType = new List<string> { "Line" };
                    seriesList[index].CustomDrawTypeIndex = 0;
                }
                break;
                case IndicatorType.Bollinger:
                    // Series supplies exactly four names for Bollinger: the unnamed slot, Middle,
                    // Upper and Lower. Traced through: the unnamed slot and Upper turn lime, the
                    // unnamed slot and Middle lose their line and display editors and are fixed to
                    // "Line", and Upper and Lower expose fill opacity.
                    if (seriesList.Count > 3)
                    {
                        seriesList[0].Color = seriesList[2].Color = Colors.Lime;
                        seriesList[1].ShowLineProperty = seriesList[0].ShowLineProperty = false;
                        seriesList[0].CustomDrawType = new List<string> { "Line" };
                        seriesList[1].CustomDrawType = new List<string> { "Line" };
                        seriesList[0].CustomDrawTypeIndex = seriesList[1].CustomDrawTypeIndex = 0;
                        seriesList[1].ShowDisplayType = seriesList[0].ShowDisplayType = false;
                        seriesList[2].ShowFillAreaOpacity = true;
                        seriesList[3].ShowFillAreaOpacity = true;
                    }
                    break;
                case IndicatorType.SineWave:
                    // Index 0 is the unnamed slot and index 1 is "Sine Wave". SineWave is not
                    // excluded from the second switch, which reopens the editors but does not
                    // touch Color, Thickness or DisplayType, so these values persist.
                    if (seriesList.Count > 1)
                    {
                        seriesList[0].Color = Colors.Lime;
                        seriesList[0].Thickness = 2;

                        seriesList[1].Color = Colors.Red;
                        seriesList[1].Thickness = 2;

                        seriesList[0].DisplayType = seriesList[1].DisplayType = IndicatorDisplayType.IndependentPane;
                    }
                    break;
                case IndicatorType.WilliamsPctR:
                    // No count guard here; it relies on Series giving WilliamsPctR exactly two
                    // names.
                    seriesList[0].Color = Colors.Green;
                    seriesList[0].Thickness = 2;

                    seriesList[1].Color = Colors.Red;
                    seriesList[1].Thickness = 2;
                    break;
                case IndicatorType.AroonOsc:
                // The five names are the unnamed slot, Moving Average Series, Aroon+, Aroon- and
                // Signal Line. Only the first two are set to draw as lines here.
                if (seriesList.Count > 4)
                {
                    seriesList[0].Color = Colors.Blue;
                    seriesList[0].DrawType = IndicatorDrawType.Line;

                    seriesList[1].Color = Colors.Red;
                    seriesList[1].DrawType = IndicatorDrawType.Line;

                    seriesList[2].Color = Colors.Green;

                    seriesList[3].Color = Colors.Green;

                    seriesList[4].Color = Colors.Green;
                }
                    break;
                case IndicatorType.FastStochastic:
                    // FastStochastic has a single unnamed series, limited to Line or Histogram
                    // with Line preselected. The exclusion in the second switch keeps this
                    // two-item list.
                    seriesList[0].CustomDrawType=new List<string> { "Line", "Histogram" };
                    seriesList[0].CustomDrawTypeIndex = 0;
                    seriesList[0].ShowDisplayType = false;
                    break;
                case IndicatorType.VolWeightedAvg:
                    seriesList[0].ShowDisplayType = seriesList[1].ShowDisplayType = false;
                    seriesList[0].ShowLineProperty = seriesList[1].ShowLineProperty = false;
                    seriesList[0].ShowDrawType = seriesList[1].ShowDrawType = false;
                    break;
                // Hides the display-type editor on every series of either type, whatever the
                // count.
                case IndicatorType.DirectionalSys:
                case IndicatorType.PPOBands:
                    for (var index = 0; index < seriesList.Count; index++)
                    {
                        seriesList[index].ShowDisplayType = false;
                    }
                    break;
                case IndicatorType.AccDistOscillator:
                    // Histogram is first in the list, so index 0 preselects Histogram. Shade
                    // opacity is raised from the shared default of 55 to 255.
                    seriesList[0].CustomDrawType=new List<string>{ "Histogram", "Column", "Line"};
                    seriesList[0].CustomDrawTypeIndex=0;
                    seriesList[0].ShowDisplayType = false;
                    seriesList[0].ShowShadeOpacity=true;
                    seriesList[0].ShadeOpacity=255;
                    break;
                case IndicatorType.Fractals:
                    // Index 0 is the unnamed slot, not "Midpoints Line".
                    seriesList[0].Thickness=2;
                    seriesList[0].DrawType=IndicatorDrawType.Line;
                    seriesList[0].Color = Colors.Silver;
                    break;
                case IndicatorType.AccumOscillator:
                    seriesList[0].DrawType = IndicatorDrawType.Line;
                    break;
                case IndicatorType.Envelope:
                    // Index 1 is the "Moving Average" series.
                    if (seriesList.Count > 1)
                    {
                        seriesList[1].Color = Colors.Green;
                    }
                    break;
                case IndicatorType.BalanceOfPower:
                    // BalanceOfPower has no empty slot, so index 0 is "%K" and index 2, the dashed
                    // one, is "Slow %K Line".
                    if (seriesList.Count > 4)
                    {
                        seriesList[0].Color = Color.FromRgb(56, 118, 29);
                        seriesList[1].Color = Color.FromRgb(0, 0, 255);
                        seriesList[2].Color = Color.FromRgb(255, 0, 255);
                        seriesList[2].Style = LinePattern.Dash;
                        seriesList[3].Color = Color.FromRgb(255, 0, 0);
                        seriesList[4].Color = Color.FromRgb(255, 153, 0);
                    }
                    break;
                case IndicatorType.LRS:
                    // Hides the plain colour editor in favour of the supply and demand colours,
                    // and hides the other editors for the single unnamed series.
                    seriesList[0].ShowColor = false;
                    seriesList[0].ShowSDColor = true;
                    seriesList[0].DemandColor = Color.FromRgb(0, 0, 255);
                    seriesList[0].SupplyColor = Color.FromRgb(255, 134, 0);
                    seriesList[0].ShowDrawType = false;
                    seriesList[0].ShowDisplayType = false;
                    seriesList[0].ShowLineProperty = false;
                    seriesList[0].ShowShadeOpacity = false;
                    break;
            }

            // Types listed here keep exactly what the first switch or the defaults gave them. Any
            // other type falls to the default, which would overwrite CustomDrawType and reset the
            // Show flags.
            switch (type)
            {
                case IndicatorType.TradeVolumeIndex:
                case IndicatorType.RainbowOscillator:
                case IndicatorType.FinalBar:
                case IndicatorType.Momentum:
                case IndicatorType.AccumDistribution:
                case IndicatorType.MedianPrice:
                case IndicatorType.SwingIndex:
                case IndicatorType.MovingAverage:
                case IndicatorType.LinearRegSlope:
                case IndicatorType.LinearRegIntercept:
                case IndicatorType.DirectionalSys:
                case IndicatorType.VolWeightedAvg:
                case IndicatorType.PPOBands:
                case IndicatorType.LinearRegRSquared:
                case IndicatorType.AccDistOscillator:
                case IndicatorType.PriceChannel:
                case IndicatorType.FastStochastic:
                case IndicatorType.Performance:
                case IndicatorType.WilliamsPctR:
                case IndicatorType.BalanceOfPower:
                case IndicatorType.Bollinger:
                case IndicatorType.LRS:
                    break;
                default:
                    // Enables every editor and gives each series fresh copies of the full option
                    // lists. This replaces any narrower CustomDrawType set earlier, so a type
                    // needing a restricted list must be added to the cases above.
                    seriesList.ForEach(s =>
                    {
                        s.ShowDrawType = true;
                        s.ShowDisplayType = true;
                        s.ShowLineProperty = true;
                        s.CustomDrawType = SeriesProperty.DrawSeriesTypes.ToList();
                        s.CustomStyle = SeriesProperty.LineStyles.ToList();
                        s.CustomDisplayType = SeriesProperty.DisplayTypes.ToList();
                    });
                    break;
            }
            return seriesList;
        }

        /// <summary>
        /// Returns the horizontal reference lines for a type. A type not in IndicatorWithLines gets
        /// an empty list, never null. Properties not set here are left at their
        /// IndicatorLineProperty defaults.
        /// </summary>
        public static List<IndicatorLineProperty> GetDefinedLines(IndicatorType type)
        {
            var lines = new List<IndicatorLineProperty>();
            if (IndicatorWithLines.Contains(type))
            {
                switch (type)
                {
                    // Symmetric levels at +50 and -50.
                    case IndicatorType.CycleOscillator:
                        lines.Add(new IndicatorLineProperty
                            {
                                Name = "50",
                                Value = 50
                            });
                        lines.Add(new IndicatorLineProperty
                            {
                                Name = "-50",
                                Value = -50
                            });
                        break;
                    case IndicatorType.BarMomentum:
                        lines.Add(new IndicatorLineProperty
                        {
                            Name = "0",
                            Value = 0
                        });
                        break;
                    // Three dashed, visible levels: 100, -100 and 0.
                    case IndicatorType.RateOfChange:
                        lines.Add(new IndicatorLineProperty
                            {
                                Name = "100",
                                Value = 100,
                                Style = LinePattern.Dash,
                                Show = true
                            });
                        lines.Add(new IndicatorLineProperty
                            {
                                Name = "-100",
                                Value = -100,
                                Style = LinePattern.Dash,
                                Show = true
                            });
                        lines.Add(new IndicatorLineProperty
                            {
                                Name = "0",
                                Value = 0,
                                Style = LinePattern.Dash,
                                Show = true
                            });
                        break;
                    // Every other listed type, for example RSI or StochKD, gets levels at 80 and
                    // 20.
                    default:
                        lines.Add(new IndicatorLineProperty
                            {
                                Name = "80",
                                Value = 80
                            });
                        lines.Add(new IndicatorLineProperty
                            {
                                Name = "20",
                                Value = 20
                            });
                        break;
                }
            }

            return lines;
        }
    }
}
