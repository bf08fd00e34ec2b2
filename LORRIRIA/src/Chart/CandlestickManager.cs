/*
 * Colors chart bars where enabled candlestick patterns occur. Each boolean property switches one
 * pattern on or off. Enabling creates that pattern's calculator once, seeds its color and flags
 * from the chart control's bullish or bearish style, and adds it to a list; disabling removes it,
 * and both ask the chart to update. Before panel 0 paints, every listed calculator runs over the
 * control's bars and each matched date gets a brush in that calculator's color. ApplyNewSettings
 * pushes a changed style to the calculators of one group, and the change shows at the next
 * recalculation.
 */
namespace LORRIRIA.Chart
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Media;

    using LORRIRIA.Classes;
    using LORRIRIA.Interfaces;

    using ModulusFE;
    using AppColors = LORRIRIA.Classes.AppColors;

    public class CandlestickManager
    {
        /// <summary>
        /// Chart used to hook panel painting, set bar brushes and request redraws.
        /// </summary>
        private IChart _Chart;

        /// <summary>
        /// Source of the bars to scan and of the bullish and bearish styles used to seed new
        /// calculators.
        /// </summary>
        private ucChart _ChartControl;

        /// <summary>
        /// Each pattern flag mirrors its property, so the setter can skip enable or disable work
        /// when the value does not change.
        /// </summary>
        private bool _BearishEngulfing = false;

        private bool _BearishShootingStar = false;

        private bool _BearishDarkCloudCover = false;

        private bool _BearishTweezerTops = false;

        private bool _BearishEveningStars = false;

        private bool _BullishEngulfing = false;

        private bool _BullishShootingStar = false;

        private bool _BullishPiercingLine = false;

        private bool _BullishTweezerBottoms = false;

        private bool _BullishMorningStars = false;

        /// <summary>
        /// Enabled calculators, at most one per type, because EnableCandlestick looks one up before
        /// creating it. List order decides which color wins when two patterns match the same date.
        /// </summary>
        private List<ICandlestickCalculator> _Calculators = new List<ICandlestickCalculator>();

        /// <summary>
        /// Painting is not hooked here; that waits for ChartLoaded or for the first enabled
        /// pattern.
        /// </summary>
        public CandlestickManager(IChart chart, ucChart dataProvider)
        {
            _Chart = chart;
            _ChartControl = dataProvider;

            _Chart.ChartLoaded += new EventHandler(_Chart_ChartLoaded);
        }

        /// <summary>
        /// Runs from ChartLoaded and also directly from EnableCandlestick with null arguments.
        /// Removing the panel handler before adding it keeps a single subscription however often
        /// this runs. If panel 0 does not exist yet, nothing is hooked, and the next enable tries
        /// again.
        /// </summary>
        void _Chart_ChartLoaded(object sender, EventArgs e)
        {
            _Chart.ChartLoaded -= new EventHandler(_Chart_ChartLoaded);
            ChartPanel panel = _Chart.GetPanelByIndex(0);
            if(panel != null)
            {
                panel.BeforPanelPaintedEvent -= mainPanel_BeforPanelPaintedEvent;
                panel.BeforPanelPaintedEvent += mainPanel_BeforPanelPaintedEvent;
            }
        }

        /// <summary>
        /// Reading BarsColor runs every calculator again, so each paint rescans all bars. Dates
        /// that match no pattern get no brush from here.
        /// </summary>
        void mainPanel_BeforPanelPaintedEvent(object sender, EventArgs e)
        {
            foreach (var barColor in BarsColor)
            {
                _Chart.BarBrush(barColor.Key, new SolidColorBrush(barColor.Value));
            }
        }

        void series_IndicatorPaintedEvent(object sender, EventArgs e)
        {
        }

        #region chart setting properties

        /// <summary>
        /// Setting the same value does nothing. A change enables or disables the matching
        /// calculator and updates the chart, and the nine properties below follow the same rule.
        /// </summary>
        public bool BearishEngulfing
        {
            get { return _BearishEngulfing; }
            set
            {
                if(_BearishEngulfing != value)
                {
                    _BearishEngulfing = value;
                    if(value)
                    {
                        EnableCandlestick(CandlestickType.BearishEngulfing);
                    }
                    else
                    {
                        DisableCandlestick(CandlestickType.BearishEngulfing);
                    }
                }
            }
        }

        public bool BearishShootingStar
        {
            get { return _BearishShootingStar; }
            set
            {
                if(_BearishShootingStar != value)
                {
                    _BearishShootingStar = value;
                    if(value)
                    {
                        EnableCandlestick(CandlestickType.BearishShootingStar);
                    }
                    else
                    {
                        DisableCandlestick(CandlestickType.BearishShootingStar);
                    }
                }
            }
        }

        public bool BearishDarkCloudCover
        {
            get { return _BearishDarkCloudCover; }
            set
            {
                if(_BearishDarkCloudCover != value)
                {
                    _BearishDarkCloudCover = value;
                    if(value)
                    {
                        EnableCandlestick(CandlestickType.BearishDarkCloudCover);
                    }
                    else
                    {
                        DisableCandlestick(CandlestickType.BearishDarkCloudCover);
                    }
                }
            }
        }

        public bool BearishTweezerTops
        {
            get { return _BearishTweezerTops; }
            set
            {
                if(_BearishTweezerTops != value)
                {
                    _BearishTweezerTops = value;
                    if(value)
                    {
                        EnableCandlestick(CandlestickType.BearishTweezerTops);
                    }
                    else
                    {
                        DisableCandlestick(CandlestickType.BearishTweezerTops);
                    }
                }
            }
        }

        public bool BearishEveningStars
        {
            get { return _BearishEveningStars; }
            set
            {
                if(_BearishEveningStars != value)
                {
                    _BearishEveningStars = value;
                    if(value)
                    {
                        EnableCandlestick(CandlestickType.BearishEveningStars);
                    }
                    else
                    {
                        DisableCandlestick(CandlestickType.BearishEveningStars);
                    }
                }
            }
        }

        public bool BullishEngulfing
        {
            get { return _BullishEngulfing; }
            set
            {
                if(_BullishEngulfing != value)
                {
                    _BullishEngulfing = value;
                    if(value)
                    {
                        EnableCandlestick(CandlestickType.BullishEngulfing);
                    }
                    else
                    {
                        DisableCandlestick(CandlestickType.BullishEngulfing);
                    }
                }
            }
        }

        public bool BullishShootingStar
        {
            get { return _BullishShootingStar; }
            set
            {
                if(_BullishShootingStar != value)
                {
                    _BullishShootingStar = value;
                    if(value)
                    {
                        EnableCandlestick(CandlestickType.BullishShootingStar);
                    }
                    else
                    {
                        DisableCandlestick(CandlestickType.BullishShootingStar);
                    }
                }
            }
        }

        public bool BullishPiercingLine
        {
            get { return _BullishPiercingLine; }
            set
            {
                if(_BullishPiercingLine != value)
                {
                    _BullishPiercingLine = value;
                    if(value)
                    {
                        EnableCandlestick(CandlestickType.BullishPiercingLine);
                    }
                    else
                    {
                        DisableCandlestick(CandlestickType.BullishPiercingLine);
                    }
                }
            }
        }

        public bool BullishTweezerBottoms
        {
            get { return _BullishTweezerBottoms; }
            set
            {
                if(_BullishTweezerBottoms != value)
                {
                    _BullishTweezerBottoms = value;
                    if(value)
                    {
                        EnableCandlestick(CandlestickType.BullishTweezerBottoms);
                    }
                    else
                    {
                        DisableCandlestick(CandlestickType.BullishTweezerBottoms);
                    }
                }
            }
        }

        public bool BullishMorningStars
        {
            get { return _BullishMorningStars; }
            set
            {
                if(_BullishMorningStars != value)
                {
                    _BullishMorningStars = value;
                    if(value)
                    {
                        EnableCandlestick(CandlestickType.BullishMorningStars);
                    }
                    else
                    {
                        DisableCandlestick(CandlestickType.BullishMorningStars);
                    }
                }
            }
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Not cached: each read builds a new dictionary through Recalculate.
        /// </summary>
        public Dictionary<DateTime, Color> BarsColor
        {
            get { return Recalculate(); }
        }

        /// <summary>
        /// Matches by group, not by pattern: a bearish style goes to every enabled bearish
        /// calculator, and a bullish style to every enabled bullish one. Disabled patterns are not
        /// touched and take the control's current style when next enabled. No chart update is
        /// requested here.
        /// </summary>
        public void ApplyNewSettings(AppColors.CandlestickStyle style)
        {
            _Calculators.ForEach(delegate(ICandlestickCalculator c)
            {
                if(ConvertCandleStickType(c.Type) == style.Type)
                {
                    c.Color = style.Color;
                    c.IncludeCandleWicks = style.IncludeCandleWicks;
                    c.RequireDecisionCandle = style.RequireDecisionCandle;
                }
            });
        }

        private void EnableCandlestick(CandlestickType candlestickType)
        {
            // Makes sure the paint handler is on panel 0 even if ChartLoaded fired before any
            // pattern was enabled.
            _Chart_ChartLoaded(this, null);
            ICandlestickCalculator calculator = _Calculators.Where(c => c.Type == candlestickType).FirstOrDefault();
            // An existing calculator keeps its current settings; only a new one is seeded from the
            // control's style for its group.
            if(calculator == null)
            {
                calculator = CreateCalculator(candlestickType);
                var style = _ChartControl.GetCandleStickColor(ConvertCandleStickType(candlestickType));
                calculator.Color = style.Color;
                calculator.IncludeCandleWicks = style.IncludeCandleWicks;
                calculator.RequireDecisionCandle = style.RequireDecisionCandle;

                _Calculators.Add(calculator);
            }

            // Requests a redraw, so the paint handler recalculates with the new list.
            _Chart.Update();
        }

        /// <summary>
        /// The five bearish types map to Bearish and the five bullish types to Bullish. Any other
        /// value falls through to Bullish.
        /// </summary>
        private AppColors.CandleStickColorType ConvertCandleStickType(CandlestickType type)
        {
            switch(type)
            {
                case CandlestickType.BearishEngulfing:
                case CandlestickType.BearishShootingStar:
                case CandlestickType.BearishDarkCloudCover:
                case CandlestickType.BearishTweezerTops:
                case CandlestickType.BearishEveningStars:
                    return AppColors.CandleStickColorType.Bearish;

                case CandlestickType.BullishEngulfing:
                case CandlestickType.BullishShootingStar:
                case CandlestickType.BullishPiercingLine:
                case CandlestickType.BullishTweezerBottoms:
                case CandlestickType.BullishMorningStars:
                    return AppColors.CandleStickColorType.Bullish;
            }
            return AppColors.CandleStickColorType.Bullish;
        }

        /// <summary>
        /// The removed calculator and its settings are dropped, so re-enabling builds a fresh one
        /// from the control's style. The chart is updated even when no calculator was found.
        /// </summary>
        private void DisableCandlestick(CandlestickType candlestickType)
        {
            ICandlestickCalculator calculator = _Calculators.Where(c => c.Type == candlestickType).FirstOrDefault();
            if(calculator != null)
            {
                _Calculators.Remove(calculator);
            }
            _Chart.Update();
        }

        /// <summary>
        /// Returns a new calculator for each listed type; a type not listed returns null.
        /// </summary>
        private ICandlestickCalculator CreateCalculator(CandlestickType candlestickType)
        {
            switch(candlestickType)
            {
                case CandlestickType.BearishEngulfing :
                    return new BearishEngulfingCalculator();
                    
                case CandlestickType.BearishShootingStar :
                    return new BearishShootingStarCalculator();
                    
                case CandlestickType.BearishDarkCloudCover :
                    return new BearishDarkCloudCoverCalculator();
                    
                case CandlestickType.BearishTweezerTops :
                    return new BearishTweezerTopsCalculator();
                    
                case CandlestickType.BearishEveningStars :
                    return new BearishEveningStarsCalculator();
                    
                case CandlestickType.BullishEngulfing :
                    return new BullishEngulfingCalculator();
                    
                case CandlestickType.BullishShootingStar :
                    return new BullishShootingStarCalculator();
                    
                case CandlestickType.BullishPiercingLine :
                    return new BullishPiercingLineCalculator();
                    
                case CandlestickType.BullishTweezerBottoms :
                    return new BullishTweezerBottomsCalculator();
                    
                case CandlestickType.BullishMorningStars :
                    return new BullishMorningStarsCalculator();
             }

            return null;
        }

        #region Calculations

        /// <summary>
        /// Copies the control's bars with ToList, then writes each calculator's dates through the
        /// indexer, so a later calculator overwrites an earlier one's color on a shared date.
        /// Example: if bearish engulfing is enabled before bearish shooting star and both match
        /// date D, D ends with the shooting star calculator's color. With no calculators the
        /// dictionary is empty.
        /// </summary>
        private Dictionary<DateTime, Color> Recalculate()
        {
            Dictionary<DateTime, Color> colors = new Dictionary<DateTime, Color>();

            List<BarData> bars = _ChartControl.Bars.ToList();

            _Calculators.ForEach(delegate(ICandlestickCalculator calculator)
            {
                calculator.Calculate(bars).ForEach(d => colors[d] = calculator.Color);
            });

            return colors;
        }
    }

    #endregion

    #endregion
}
