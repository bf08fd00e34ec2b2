/*
 * Base for indicators whose values are computed from bar history with the ModulusFE Tasdk library.
 * OnBars is the entry point: it throttles quote-only updates and skips recalculation when the last
 * quote changed nothing relevant. It then calls the subclass's ProcessHistoryAndCalculate under a
 * lock, resamples the result when the indicator's periodicity or interval differs from the
 * manager's default, and pushes the values of this indicator and its twins to the chart on the UI
 * thread. Static helpers convert between nullable arrays and one-based library Fields, build
 * navigators and pick a price column from bars.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using ModulusFE;
using ModulusFE.LineStudies.ImageObject;
using ModulusFE.Tasdk;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Indicators
{
    public abstract class CustomCalculatedIndicator : CustomIndicator
    {
        /// <summary>
        /// Decides whether this indicator must recalculate on every quote, and caches the answer.
        /// It is true when any parameter is an indicator object, or a string equal to the Name or
        /// Id of an entry in the data study list. With no wrapped indicator it returns true without
        /// caching; if the check throws, it returns true and leaves the cache empty, so the next
        /// call tries again.
        /// </summary>
        protected virtual bool NeedToRefreshEachQuote()
        {
            if (needToRefreshEachQuoteFlag != null)
                return needToRefreshEachQuoteFlag.Value;

            if (WrappedIndicator == null) return true;

            var list = ((ModulusFE.Indicators.Indicator)WrappedIndicator)._params.ToList();

            try
            {
                needToRefreshEachQuoteFlag = list.Any(o =>
                                                      (o is string)
                                                          ? LORRIRIAApp.GetDataStudyList().Any(data => (string)o == data.Name || (string)o == data.Id)
                                                          : (o is ModulusFE.Indicators.Indicator));

                return needToRefreshEachQuoteFlag.Value;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Library fields are one-based, so array element i goes to record i+1; null elements are
        /// passed through unchanged.
        /// </summary>
        internal static Field ToField(string fieldName, double?[] data)
        {
            var field = new Field(data.Length, fieldName);
            for (int i = 0; i < data.Length; i++)
            {
                field.Value((i + 1), data[i]);
            }
            return field;
        }

        /// <summary>
        /// Reverse of ToField: record i+1 becomes element i, so a round trip keeps both length and
        /// order.
        /// </summary>
        internal static double?[] FromField(Field field)
        {
            var result = new double?[field.RecordCount];
            for (int i = 0; i < field.RecordCount; i++)
                result[i] = field.Value(i + 1);
            return result;
        }

        /// <summary>
        /// Same copy, but each value passes through transform with its zero-based index first;
        /// subclasses use this to null out warm-up entries.
        /// </summary>
        internal static double?[] FromField(Field field, Func<int, double?, double?> transform)
        {
            var result = new double?[field.RecordCount];
            for (int i = 0; i < field.RecordCount; i++)
                result[i] = transform(i, field.Value(i + 1));
            return result;
        }

        /// <summary>
        /// Puts every given field into one new recordset behind a fresh navigator; the library
        /// routines read their input fields through it.
        /// </summary>
        internal static Navigator CreateNavigator(params Field[] fields)
        {
            var navigator = new Navigator();
            var recordset = new Recordset();
            foreach (var field in fields)
                recordset.AddField(field);

            navigator.Recordset_ = recordset;
            return navigator;
        }

        /// <summary>
        /// Picks a bar column from the text after the last dot of the parameter, compared without
        /// case, so "A.close" and "B.Close" both return closes. A blank parameter or one with no
        /// dot is logged and yields one zero per bar. Any other suffix throws
        /// InvalidOperationException.
        /// </summary>
        internal static double?[] GetSourceData(string sourceDataParameter, List<BarData> barsData)
        {
            if (string.IsNullOrWhiteSpace(sourceDataParameter) || sourceDataParameter.IndexOf('.') == -1)
            {
                _log.Error("Wring source: ");
                var resultError = new double?[barsData.Count];
                for (int i = 0; i < resultError.Length; i++)
                    resultError[i] = 0;
                return resultError;
            }

            string[] sourceData = sourceDataParameter.Split('.');
            if (sourceData.Length != 0)
            {
                string baseType = sourceData.Last();

                if (baseType.Equals("Close", StringComparison.OrdinalIgnoreCase))
                    return barsData.Select(o => o.Close).Cast<double?>().ToArray();
                
                if (baseType.Equals("Open", StringComparison.OrdinalIgnoreCase))
                    return barsData.Select(o => o.Open).Cast<double?>().ToArray();

                if (baseType.Equals("High", StringComparison.OrdinalIgnoreCase))
                    return barsData.Select(o => o.High).Cast<double?>().ToArray();

                if (baseType.Equals("Low", StringComparison.OrdinalIgnoreCase))
                    return barsData.Select(o => o.Low).Cast<double?>().ToArray();

                if (baseType.Equals("Volume", StringComparison.OrdinalIgnoreCase))
                    return barsData.Select(o => o.Volume).Cast<double?>().ToArray();
            }

            throw new InvalidOperationException();
        }

        /// <summary>
        /// Each Param helper reads the wrapped indicator's parameter at a position and casts it; an
        /// unboxing cast fails on a value of another type, while ParamString returns null instead.
        /// </summary>
        protected int ParamInt(int index)
        {
            return (int)((ModulusFE.Indicators.Indicator)WrappedIndicator).GetParameterValue(index);
        }

        protected bool ParamBool(int index)
        {
            return (bool)((ModulusFE.Indicators.Indicator)WrappedIndicator).GetParameterValue(index);
        }

        protected string ParamString(int index)
        {
            return ((ModulusFE.Indicators.Indicator)WrappedIndicator).GetParameterValue(index) as string;
        }

        protected double ParamDouble(int index)
        {
            return (double)((ModulusFE.Indicators.Indicator)WrappedIndicator).GetParameterValue(index);
        }

        protected IndicatorType ParamIndicatorType(int index)
        {
            return (IndicatorType)((ModulusFE.Indicators.Indicator)WrappedIndicator).GetParameterValue(index);
        }

        protected CustomPriceType ParamPriceType(int index)
        {
            return (CustomPriceType)((ModulusFE.Indicators.Indicator)WrappedIndicator).GetParameterValue(index);
        }

        private List<string> ValidateParameters(int valuesAmount)
        {
            var studyParams = StockChartX_IndicatorsParameters.GetIndicatorParameters(IndicatorType);
            var parameters = studyParams.Select((t,i)=>((ModulusFE.Indicators.Indicator) WrappedIndicator).GetParameterValue(i)).ToList();

            var method = IndicatorManager.RegisteredIndicators[IndicatorType].GetMethod("ValidateParameters");

            if (method == null)
            {
                return new List<string>();
            }

            try
            {
                var errors = new List<string>();

                return errors;
            }
            catch (Exception)
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Validates the parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <param name="valuesAmount">Amount of bars in series</param>
        /// <returns></returns>
        public List<string> ValidateParameters(List<object> parameters, int valuesAmount)
        {
            return ValidateParameters(valuesAmount);
        }

        /// <summary>
        /// Treats the IndicatorType members from Simple to Volume as the moving-average range; any
        /// value outside that range counts as not a moving average.
        /// </summary>
        protected static bool IsNotMA(IndicatorType indicator)
        {
            return indicator < IndicatorType.Simple || indicator > IndicatorType.Volume;
        }

        public virtual void OnRemoving()
        {
        }

        internal virtual void OnSeriesPropertiesChanged(string source)
        { }

        internal virtual void OnVisibleDateChanged()
        {
        }

        static readonly NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Shared library calculator instances; being static, one object of each is used by every
        /// indicator instance.
        /// </summary>
        internal static MovingAverage MovingAverage = new MovingAverage();
        internal static Oscillator Oscillator = new Oscillator();
        internal static Bands Bands = new Bands();
        internal static Index Index = new Index();
        internal static General General = new General();
        internal static LinearRegression LinearRegression = new LinearRegression();

        internal static readonly double? NULL_VALUE = null;

        /// <summary>
        /// Result column for library calls that take one; bands and MACD add their own suffixes.
        /// </summary>
        protected const string ResultKey = "Result";

        /// <summary>
        /// Result column named after the indicator's class, e.g. "DirectionalMovementSystem" (the
        /// type's name may be one of its aliases).
        /// </summary>
        protected string IndicatorName { get { return GetType().Name; } }

        /// <summary>
        /// Blanks the warm-up: values before index periods become null.
        /// </summary>
        protected static double? RemoveExtraPrePeriods(int index, double? value, int periods)
        {
            // With periods 14, indices 0 to 13 become null. That blanks one more entry than the
            // index < periods - 1 lambdas in CommodityChannelIndex and DetrendedPriceOscillator.
            return index < periods ? null : value;
        }

        protected CustomCalculatedIndicator(IndicatorManager indicatorManager, IndicatorType indicatorType)
        {
            // Twins and Lines start as empty lists, so OnBars and the property setters can iterate
            // them without null checks.
            IndicatorManager = indicatorManager;
            IndicatorType = indicatorType;
            Twins = new List<CustomIndicator>();
            Lines = new List<IndicatorLineProperty>();
        }

        #region Properties

        /// <summary>
        /// Serialises the unchanged-quote check and the calculation in OnBars with the reset of
        /// lastRequestDate in Update.
        /// </summary>
        object lockObj = new object();
        internal object Tag;
        
        public bool IsLocked { get; set; }

        /// <summary>
        /// Cached result of NeedToRefreshEachQuote; stays null until a check completes without
        /// throwing.
        /// </summary>
        bool? needToRefreshEachQuoteFlag;

        protected IndicatorManager IndicatorManager;

        List<BarData> lastBars;

        public Dictionary<DateTime, Color> BarColors = new Dictionary<DateTime, Color>();
        public List<PanelShadeItem> ShadeColors = new List<PanelShadeItem>();

        #region Properties - Chart Periodicity

        EPeriodicity? periodicity;
        /// <summary>
        /// A new value clears Values on this indicator and on every twin, which raises their
        /// Calculated events with null; assigning the current value does nothing.
        /// </summary>
        public EPeriodicity? Periodicity
        {
            get { return periodicity; }
            set
            {
                if (periodicity == value) return;

                periodicity = value;
                Values = null;
                foreach (var customIndicator in Twins)
                {
                    customIndicator.Values = null;
                }
            }
        }

        int? interval;
        /// <summary>
        /// Same clearing rule as Periodicity: a changed interval drops the values of this indicator
        /// and all its twins.
        /// </summary>
        public int? Interval
        {
            get { return interval; }
            set
            {
                if (interval == value) return;

                interval = value;
                Values = null;
                foreach (var customIndicator in Twins)
                {
                    customIndicator.Values = null;
                }
            }
        }
        #endregion

        #region Indicator.IndicatorEx specific properties

        public IndicatorType IndicatorType { get; set; }

        public TimeZoneInfo AppTimeZone { get; set; }

        /// <summary>
        /// Extra output lines kept in step by OnBars: they share the WasRecordAdded flag, the
        /// resampling and the chart update.
        /// </summary>
        public List<CustomIndicator> Twins { get; set; }

        public List<IndicatorLineProperty> Lines { get; set; }

        public bool UseCustomDraw;
        public string CustomDrawText = string.Empty;
        public string CustomDrawFontName = "Calibri";
        public double CustomDrawFontSize = 12;
        public ImageAlign CustomDrawAlign = ImageAlign.Center;
        #endregion

        #endregion

        /// <summary>
        /// Returns values that will be drawn on panel
        /// </summary>
        protected abstract double?[] ProcessHistoryAndCalculate(List<BarData> bars);

        /// <summary>
        /// Date, high and low of the last quote that led to a recalculation, which OnBars compares
        /// against the next quote. The MinValue date makes the first comparison fail for any real
        /// quote.
        /// </summary>
        DateTime lastRequestDate = DateTime.MinValue;
        double lastHigh = double.MinValue, lastLow = double.MaxValue;
        /// <summary>
        /// Time of the last OnBars call that got past the one-second throttle.
        /// </summary>
        DateTime lastThrottledQuote = DateTime.MinValue;

        /// <summary>
        /// Forces a recalculation: resetting lastRequestDate defeats the unchanged-quote check.
        /// OnBars then runs with an empty list and a null flag, which bypasses the throttle, and
        /// finally the manager is told an update is required.
        /// </summary>
        public void Update()
        {
            lock (lockObj)
            {
                lastRequestDate = DateTime.MinValue;
            }
            OnBars(new List<BarData>(), null);
            IndicatorManager.IndicatorUpdateRequired(this);
        }
        
        public void OnBars(List<BarData> bars, bool? wasBarAdded)
        {
            // When the flag is false (a quote changed the current bar), calls arriving less than a
            // second after the last passing call are dropped; true or null always pass.
            if (wasBarAdded != null && !wasBarAdded.Value)
            {
                if ((DateTime.Now - lastThrottledQuote).TotalSeconds < 1)
                {
                    return;
                };
            }
            lastThrottledQuote = DateTime.Now;

            // For an indicator that depends on no other study, a quote is skipped when its date is
            // not later and its range stays inside the stored one, as long as Values already match
            // the bar count. With a stored high of 10 and low of 8, a quote at high 9.5 and low
            // 8.2 is skipped, while a quote at high 10.5 recalculates.
            if (!this.NeedToRefreshEachQuote())
            {
                lock (lockObj)
                {
                    var lastQuote = bars.LastOrDefault();
                    if (lastQuote != null)
                    {
                        if (lastRequestDate >= lastQuote.Date
                            && lastLow <= lastQuote.Low 
                            && lastHigh >= lastQuote.High
                            && this.Values != null 
                            && this.Values.Length == bars.Count)
                        {
                            return;
                        }
                        else
                        {
                            this.lastHigh = lastQuote.High;
                            this.lastLow = lastQuote.Low;
                            this.lastRequestDate = lastQuote.Date;
                        }
                    }
                }
            }

            lastBars = bars;

            List<IndicatorSupplyNDemandItem> supplyNDemand = new List<IndicatorSupplyNDemandItem>();

            try
            {
                lock (lockObj)
                {
                    // WasRecordAdded is set before Values so that the Calculated event raised by
                    // the Values setter carries it; the setter then clears it.
                    if (wasBarAdded != null)
                    {
                        WasRecordAdded = wasBarAdded.Value;
                        Twins.ForEach(o => o.WasRecordAdded = wasBarAdded.Value);
                    }

                    Values = ProcessHistoryAndCalculate(bars);

                    if (WrappedIndicator.IsSupplyAndDemand)
                        supplyNDemand = (this as SupplyAndDemand).ProcessHistoryAndCalculate1(bars);
                }

                // Runs only when this indicator has its own periodicity and interval, one of them
                // differs from the manager's default, and the alert data provider holds bars. The
                // index of the provider's earliest date within bars then becomes the offset for
                // resampling, and only an offset above zero changes anything.
                if (Periodicity != null && Interval != null && (this.IndicatorManager.DefaultPeriodicity != Periodicity || this.IndicatorManager.DefaultInterval != Interval) && this.IndicatorManager.BarsSource is IAlertDataProvider
                    && ((IAlertDataProvider)this.IndicatorManager.BarsSource).Bars != null && Values != null && Values.Length !=0
                    && ((IAlertDataProvider)this.IndicatorManager.BarsSource).Bars.Count > 0
                    && this.Values.Length != 0)
                {
                    var dataSource = ((IAlertDataProvider)this.IndicatorManager.BarsSource);

                    var minDate = dataSource.Bars.Min(o => o.Date);

                    var item = bars.FirstOrDefault(o => o.Date == minDate);

                    if (item != null)
                    {
                        int index = bars.IndexOf(item);
                        if (index > 0)
                        {
                            Values = GetValues(Values, index, dataSource);
                            for (int i = 0; i < this.Twins.Count; ++i)
                            {
                                Twins[i].Values = GetValues(Twins[i].Values, index, dataSource);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            // Chart edits run on the UI thread. Each value of this indicator and its twins is
            // written by record index under the indicator's name, null Values write nothing, and
            // the manager is notified after all writes.
            this.IndicatorManager.BeginInvokeInUi(chart =>
            {
                foreach (var indicator in new CustomIndicator[] { this }.Concat(Twins))
                {
                    var values = indicator.Values ?? new double?[0];
                    for (int i = 0; i < values.Length; i++)
                        chart.EditValueByRecord(indicator.Name, i, values[i]);
                }
                this.IndicatorManager.OnIndicatorNewData();
            });
        }

        /// <summary>
        /// Stretches the part of the array from initialOffset to the end over the whole array
        /// length, walking backward from the last value, which is copied unchanged. Each step moves
        /// back (count - initialOffset) / provider bar count positions and reads there with
        /// interpolation. For example, 100 values, offset 40 and 30 provider bars give a step of 2,
        /// so slot 98 reads position 97 and slot 97 reads position 95.
        /// </summary>
        private double?[] GetValues(double?[] originalValues, int initialOffset, IAlertDataProvider dataSource)
        {
            var sourceValues = originalValues.ToList();
            var values = new double?[sourceValues.Count];

            double originalPosition = sourceValues.Count - 1;
            double periodFactor = (double)(sourceValues.Count - initialOffset) / dataSource.Bars.Count;

            values[values.Length - 1] = sourceValues.Last();
            for (int i = values.Length - 2; i >= 0; --i)
            {
                // The position can go below zero for early slots; GetValue then casts toward zero,
                // and slots at or below -1 have no record and are left null.
                originalPosition -= periodFactor;
                values[i] = originalPosition > -1 ? GetValue(sourceValues, originalPosition) : NULL_VALUE;
            }
            return values;
        }

        /// <summary>
        /// Linear interpolation at a fractional position: position 4.25 between values 10 and 14
        /// gives 10 + 4 × 0.25 = 11. A whole position returns the stored value, even if it is null,
        /// and a null neighbour makes the result null.
        /// </summary>
        private double? GetValue(List<double?> originalValues, double indexDouble)
        {
            var startIndex = (int) indexDouble;
            var endIndex = (int) Math.Ceiling(indexDouble);

            if (startIndex == endIndex)
            {
                return originalValues[startIndex];
            }

            var startValue = originalValues[startIndex];
            var fullValue = originalValues[endIndex];

            if (!startValue.HasValue || !fullValue.HasValue)
            {
                return null;
            }

            var the = (fullValue.Value - startValue.Value) * (indexDouble - startIndex);

            return startValue.Value + the;
        }
    }
}
