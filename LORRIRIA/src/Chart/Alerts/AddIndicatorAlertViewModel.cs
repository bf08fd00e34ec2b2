/*
 * Backs a dialog that creates or edits an alert on a chart series. The watched series is a symbol
 * or an indicator series, and each of up to two operands is either a fixed number or an indicator,
 * optionally narrowed to one of its twins. The constructor builds the Series and ValuesTypes lists
 * and, for an edited alert, restores the earlier selections. Each setter here raises
 * OnPropertyChanged when its value changes, and the override reacts by recomputing operand
 * visibility and sub-series lists and by regenerating Comment. CreateAlert maps SelectedCondition
 * to a concrete SeriesAlert subclass and copies the selections onto it, with operand 1 stored in
 * the alert's second value slot and operand 2 in its third. Validate checks that each value the
 * chosen condition needs is present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using JetBrains.Annotations;
using LORRIRIA.Chart.Alerts.IndicatorAlerts;
using LORRIRIA.Converters;
using LORRIRIA.Helper;
using LORRIRIA.Helpers;
using LORRIRIA.Indicators;
using ModulusFE.Indicators;
using CustomIndicator = LORRIRIA.Indicators.CustomIndicator;

namespace LORRIRIA.Chart.Alerts
{
    public class AddIndicatorAlertViewModel : AddAlertBaseViewModel
    {
        /// <summary>
        /// Compared against the incoming name in OnPropertyChanged to detect that SelectedSeries
        /// changed.
        /// </summary>
        public static string SelectedSeriesPropertyName = StaticReflection.GetMemberName<AddIndicatorAlertViewModel>(o => o.SelectedSeries);

        private readonly IndicatorManager _indicatorManager;
        private readonly List<string> _symbol;
        private readonly ISymbolSource _symbolSource;
        private List<ValueTypeViewModel> _series;
        private ValueTypeViewModel _selectedSeries;
        private List<ValueTypeViewModel> _valuesTypes;
        private ValueTypeViewModel _selectedValuesType1;
        private CustomIndicator _selectedSubSeries1;
        private List<CustomIndicator> _subSeries1;

        private bool _isSubSeries1Visible;

        private List<CustomIndicator> _subSeries2;
        private CustomIndicator _selectedSubSeries2;

        private bool _isSubSeries2Visible;
        private ValueTypeViewModel _selectedValuesType2;
        /// <summary>
        /// Shared entry meaning "enter a fixed number" as an operand, placed first in ValuesTypes;
        /// SetAlertValueOrSeries and InvalideValueState recognise it by reference, so another
        /// instance with the same Name is treated as an ordinary entry.
        /// </summary>
        public static ValueTypeViewModel ValueViewModel = new ValueTypeViewModel {Name = "Value"};
        private bool _isValue1Fixed;
        private bool _isValue2Fixed;
        private double? _selectedPrice1;
        private double? _selectedPrice2;
        private bool _areValueAndSeries1Visible;
        private bool _areValueAndSeries2Visible;

        /// <summary>
        /// The watched series can be one of the symbols or any series of the chart's indicators;
        /// each operand is a fixed value or one of the indicators, narrowed to a twin through its
        /// sub-series. Without an indicator manager only the symbols are offered. A given price
        /// fills both fixed values; an edited alert's series and operands replace the defaults.
        /// </summary>
        public AddIndicatorAlertViewModel(IndicatorManager indicatorManager, List<string> symbol, ISymbolSource symbolSource, HashSet<string> reservedAlertNames,
            SeriesAlert modifiedAlert = null, double? price = null)
            : base(modifiedAlert, price, reservedAlertNames)
        {
            _indicatorManager = indicatorManager;
            _symbol = symbol;
            _symbolSource = symbolSource;

            // Symbols come first and are flagged IsSymbol, so the default selection below is the
            // first symbol; with no symbols it falls to the first indicator, or null when nothing
            // is offered.
            var series = _symbol.Select(name => new ValueTypeViewModel {Name = name, IsSymbol = true}).ToList();
            var valuesTypes = new List<ValueTypeViewModel> {ValueViewModel};
            if (_indicatorManager != null)
            {
                // Each allowed indicator offers itself and all its twins as watchable series, but
                // only itself as an operand; a twin is picked as an operand later through the
                // sub-series list.
                foreach (CustomCalculatedIndicator indicator in _indicatorManager.Indicators.Where(IsIndicatorAllowed))
                {
                    series.Add(new ValueTypeViewModel {Name = indicator.Name, Object = indicator});
                    series.AddRange(indicator.Twins.Select(twin => new ValueTypeViewModel {Name = twin.Name, Object = twin}));
                    valuesTypes.Add(new ValueTypeViewModel {Name = indicator.Name, Object = indicator});
                }
            }
            Series = series;
            ValuesTypes = valuesTypes;

            // Defaults are set before the edit branch: both operands start as the fixed-value
            // entry and both fixed prices take the given price, which may be null.
            SelectedSeries = Series.FirstOrDefault();
            SelectedValuesType1 = ValueViewModel;
            SelectedValuesType2 = ValueViewModel;
            SelectedPrice1 = price;
            SelectedPrice2 = price;

            if (modifiedAlert == null)
                return;

            // Symbol alerts are matched by name among the symbol entries, indicator alerts by the
            // stored indicator object; with no match SelectedSeries becomes null, which Validate
            // rejects.
            SelectedSeries = modifiedAlert.IsSymbolAlert
                                 ? Series.FirstOrDefault(p => p.IsSymbol && p.Name == modifiedAlert.Symbol)
                                 : Series.FirstOrDefault(p => p.Object == modifiedAlert.Indicator);

            double? selectedPrice;
            List<CustomIndicator> subSeries;
            // Starts at the fixed-value entry because GetValueOrSubSeries leaves it untouched for
            // a fixed operand.
            ValueTypeViewModel valuesType = ValueViewModel;
            CustomIndicator selectedSubSeries = null;
            // An operand is restored only when it was fixed or had an indicator; otherwise the
            // defaults above stay.
            if (modifiedAlert.IsFixedValue2 || modifiedAlert.Indicator2 != null)
            {
                GetValueOrSubSeries(modifiedAlert.IsFixedValue2, out selectedPrice, modifiedAlert.FixedValue2, modifiedAlert.Indicator2, ref valuesType, ValuesTypes, out subSeries, ref selectedSubSeries);
                // The operand is chosen first, because choosing it resets its sub-series.
                SelectedValuesType1 = valuesType;
                SelectedPrice1 = selectedPrice;
                // subSeries is null for a fixed operand, so the lists built by
                // InvalidateVisualState1 when the operand was set are kept.
                if (subSeries != null)
                {
                    SubSeries1 = subSeries;
                    SelectedSubSeries1 = selectedSubSeries;
                }
            }

            // Reset before the second operand so values from the first do not carry over through
            // the ref parameters.
            valuesType = ValueViewModel;
            selectedSubSeries = null;
            if (modifiedAlert.IsFixedValue3 || modifiedAlert.Indicator3 != null)
            {
                GetValueOrSubSeries(modifiedAlert.IsFixedValue3, out selectedPrice, modifiedAlert.FixedValue3, modifiedAlert.Indicator3, ref valuesType, ValuesTypes, out subSeries, ref selectedSubSeries);
                SelectedValuesType2 = valuesType;
                SelectedPrice2 = selectedPrice;
                if (subSeries != null)
                {
                    SubSeries2 = subSeries;
                    SelectedSubSeries2 = selectedSubSeries;
                }
            }
        }

        /// <summary>
        /// Operand choices: the fixed-value entry followed by each allowed indicator, without
        /// twins.
        /// </summary>
        public List<ValueTypeViewModel> ValuesTypes
        {
            get { return _valuesTypes; }
            set
            {
                if (Equals(value, _valuesTypes))
                    return;
                _valuesTypes = value;
                OnPropertyChanged("ValuesTypes");
            }
        }

        /// <summary>
        /// Setting this makes OnPropertyChanged rebuild operand 1's fixed flag, sub-series list and
        /// sub-series selection.
        /// </summary>
        public ValueTypeViewModel SelectedValuesType1
        {
            get { return _selectedValuesType1; }
            set
            {
                if (value == _selectedValuesType1)
                    return;
                _selectedValuesType1 = value;
                OnPropertyChanged("SelectedValuesType1");
            }
        }

        public ValueTypeViewModel SelectedValuesType2
        {
            get { return _selectedValuesType2; }
            set
            {
                if (Equals(value, _selectedValuesType2)) return;
                _selectedValuesType2 = value;
                OnPropertyChanged("SelectedValuesType2");
            }
        }

        /// <summary>
        /// Fixed number for operand 1; null means none was entered, which Validate rejects only
        /// when operand 1 is fixed and the condition uses it.
        /// </summary>
        public double? SelectedPrice1
        {
            get { return _selectedPrice1; }
            set
            {
                if (value.Equals(_selectedPrice1))
                    return;
                _selectedPrice1 = value;
                OnPropertyChanged("SelectedPrice1");
            }
        }

        public double? SelectedPrice2
        {
            get { return _selectedPrice2; }
            set
            {
                if (value.Equals(_selectedPrice2))
                    return;
                _selectedPrice2 = value;
                OnPropertyChanged("SelectedPrice2");
            }
        }

        /// <summary>
        /// Watchable series: symbols, then each allowed indicator followed by its twins.
        /// </summary>
        public List<ValueTypeViewModel> Series
        {
            get { return _series; }
            set
            {
                if (Equals(value, _series))
                    return;
                _series = value;
                OnPropertyChanged("Series");
            }
        }

        /// <summary>
        /// When an indicator series is chosen, OnPropertyChanged fills any unset upper and lower
        /// bounds from that series' last value.
        /// </summary>
        public ValueTypeViewModel SelectedSeries
        {
            get { return _selectedSeries; }
            set
            {
                if (value == _selectedSeries)
                    return;

                _selectedSeries = value;
                OnPropertyChanged("SelectedSeries");
            }
        }

        /// <summary>
        /// Choices for operand 1 when it is an indicator with twins: the indicator first, then its
        /// twins; null otherwise.
        /// </summary>
        public List<CustomIndicator> SubSeries1
        {
            get { return _subSeries1; }
            set
            {
                if (Equals(value, _subSeries1))
                    return;
                _subSeries1 = value;
                OnPropertyChanged("SubSeries1");
            }
        }

        /// <summary>
        /// The exact indicator or twin used for operand 1; CreateAlert prefers it over the operand
        /// entry's own indicator.
        /// </summary>
        public CustomIndicator SelectedSubSeries1
        {
            get { return _selectedSubSeries1; }
            set
            {
                if (Equals(value, _selectedSubSeries1))
                    return;
                _selectedSubSeries1 = value;
                OnPropertyChanged("SelectedSubSeries1");
            }
        }

        public List<CustomIndicator> SubSeries2
        {
            get { return _subSeries2; }
            set
            {
                if (Equals(value, _subSeries2))
                    return;
                _subSeries2 = value;
                OnPropertyChanged("SubSeries2");
            }
        }

        public CustomIndicator SelectedSubSeries2
        {
            get { return _selectedSubSeries2; }
            set
            {
                if (Equals(value, _selectedSubSeries2))
                    return;
                _selectedSubSeries2 = value;
                OnPropertyChanged("SelectedSubSeries2");
            }
        }

        /// <summary>
        /// Derived from SelectedValuesType1 by InvalidateVisualState1: true exactly when the
        /// fixed-value entry is selected.
        /// </summary>
        public bool IsValue1Fixed
        {
            get { return _isValue1Fixed; }
            set
            {
                if (value == _isValue1Fixed) return;
                _isValue1Fixed = value;
                OnPropertyChanged("IsValue1Fixed");
            }
        }

        public bool IsValue2Fixed
        {
            get { return _isValue2Fixed; }
            set
            {
                if (value == _isValue2Fixed) return;
                _isValue2Fixed = value;
                OnPropertyChanged("IsValue2Fixed");
            }
        }

        /// <summary>
        /// True only when operand 1 is an indicator with at least one twin, so there is a
        /// sub-series to choose.
        /// </summary>
        public bool IsSubSeries1Visible
        {
            get { return _isSubSeries1Visible; }
            set
            {
                if (value == _isSubSeries1Visible) return;
                _isSubSeries1Visible = value;
                OnPropertyChanged("IsSubSeries1Visible");
            }
        }

        public bool IsSubSeries2Visible
        {
            get { return _isSubSeries2Visible; }
            set
            {
                if (value == _isSubSeries2Visible) return;
                _isSubSeries2Visible = value;
                OnPropertyChanged("IsSubSeries2Visible");
            }
        }

        /// <summary>
        /// Set from SelectedCondition: operand 1 is shown for conditions in PriceConditions or
        /// TunnelsConditions, operand 2 only for TunnelsConditions.
        /// </summary>
        public bool AreValueAndSeries1Visible
        {
            get { return _areValueAndSeries1Visible; }
            set
            {
                if (value == _areValueAndSeries1Visible) return;
                _areValueAndSeries1Visible = value;
                OnPropertyChanged("AreValueAndSeries1Visible");
            }
        }

        public bool AreValueAndSeries2Visible
        {
            get { return _areValueAndSeries2Visible; }
            set
            {
                if (value == _areValueAndSeries2Visible) return;
                _areValueAndSeries2Visible = value;
                OnPropertyChanged("AreValueAndSeries2Visible");
            }
        }

        /// <summary>
        /// Matches the entry whose indicator wraps the given chart indicator; symbol entries have a
        /// null Object and are skipped, and no match leaves the selection unchanged.
        /// </summary>
        public void SelectSeries(Indicator s)
        {
            ValueTypeViewModel selectedSeries = Series.FirstOrDefault(p => p.Object != null && p.Object.WrappedIndicator == s);
            if (selectedSeries != null)
                SelectedSeries = selectedSeries;
        }

        /// <summary>
        /// Drops locked indicators and those whose names start with either of two fixed prefixes,
        /// compared with the invariant culture.
        /// </summary>
        private bool IsIndicatorAllowed(CustomCalculatedIndicator i)
        {
            return !i.IsLocked && !((CustomIndicator) i).Name.StartsWith("ATSLive_", StringComparison.InvariantCulture) &&
                   !((CustomIndicator) i).Name.StartsWith("LORRIRIACustom_", StringComparison.InvariantCulture);
        }

        /// <summary>
        /// Rebuilds one operand's selections from a stored alert. A fixed operand yields only the
        /// price and leaves selectedValuesType and selectedSubSeries as they came in. A stored
        /// top-level indicator selects its own ValuesTypes entry, and a stored twin selects the
        /// entry of the indicator whose Twins contain it. In both cases the sub-series list is that
        /// owner followed by its twins, and the selected sub-series is the stored indicator itself.
        /// </summary>
        private static void GetValueOrSubSeries(bool isFixed, out double? selectedPrice, double? fixedValue, CustomIndicator indicator, ref ValueTypeViewModel selectedValuesType,
            List<ValueTypeViewModel> valuesTypes, out List<CustomIndicator> subSeries, ref CustomIndicator selectedSubSeries)
        {
            selectedPrice = null;
            subSeries = null;
            if (isFixed)
            {
                selectedPrice = fixedValue;
                return;
            }

            if (indicator is CustomCalculatedIndicator)
            {
                // Yields null when the indicator is no longer offered, and SingleOrDefault throws
                // if it matches more than one entry.
                selectedValuesType = valuesTypes.SingleOrDefault(v => Equals(v.Object, indicator));
                subSeries = new List<CustomIndicator> {indicator};
                subSeries.AddRange(((CustomCalculatedIndicator) indicator).Twins);
            }
            else
            {
                CustomCalculatedIndicator selectedIndicator = null;
                // Skips the fixed-value entry, whose Object is null and would fail the Twins
                // lookup below.
                foreach (var customIndicatorModel in valuesTypes.Except(ValueViewModel))
                {
                    var verifiedIndicator = (CustomCalculatedIndicator) customIndicatorModel.Object;
                    if (verifiedIndicator.Twins.Contains(indicator))
                    {
                        selectedValuesType = customIndicatorModel;
                        selectedIndicator = verifiedIndicator;
                        break;
                    }
                }
                subSeries = new List<CustomIndicator> {selectedIndicator};
                subSeries.AddRange(selectedIndicator.Twins);
            }
            selectedSubSeries = indicator;
        }

        /// <summary>
        /// Builds a new alert from the current selections. Price and channel conditions copy
        /// SelectedPrice1, and SelectedPrice2 for channels, whatever kind each operand is; the
        /// IsFixedValue flags set below sit alongside these values. Move conditions read delta,
        /// percent and bar expiry with .Value, which succeeds only when they are non-null, as
        /// Validate requires. Any other condition throws NotImplementedException.
        /// </summary>
        protected override Alert CreateAlert()
        {
            SeriesAlert alert;
            switch (SelectedCondition)
            {
                case Condition.Crossing:
                    alert = new CrossingIndicatorAlert
                    {
                        FixedValue2 = SelectedPrice1,
                    };
                    break;
                case Condition.CrossingUp:
                    alert = new CrossingUpIndicatorAlert
                    {
                        FixedValue2 = SelectedPrice1,
                    };
                    break;
                case Condition.CrossingDown:
                    alert = new CrossingDownIndicatorAlert
                    {
                        FixedValue2 = SelectedPrice1,
                    };
                    break;
                case Condition.More:
                    alert = new PriceMoreIndicatorAlert
                    {
                        FixedValue2 = SelectedPrice1,
                    };
                    break;
                case Condition.MoreEqual:
                    alert = new PriceMoreEqualIndicatorAlert
                    {
                        FixedValue2 = SelectedPrice1,
                    };
                    break;
                case Condition.Less:
                    alert = new PriceLessIndicatorAlert
                    {
                        FixedValue2 = SelectedPrice1,
                    };
                    break;
                case Condition.LessEqual:
                    alert = new PriceLessEqualIndicatorAlert
                    {
                        FixedValue2 = SelectedPrice1,
                    };
                    break;
                case Condition.Equal:
                    alert = new PriceEqualIndicatorAlert
                    {
                        FixedValue2 = SelectedPrice1,
                    };
                    break;
                case Condition.EnteringChannel:
                    alert = new EnteringChannelIndicatorAlert
                    {
                        FixedValue2 = SelectedPrice1,
                        FixedValue3 = SelectedPrice2,
                    };
                    break;
                case Condition.ExitingChannel:
                    alert = new ExitingChannelIndicatorAlert
                    {
                        FixedValue2 = SelectedPrice1,
                        FixedValue3 = SelectedPrice2,
                    };
                    break;
                case Condition.InsideChannel:
                    alert = new InsideChannelIndicatorAlert
                    {
                        FixedValue2 = SelectedPrice1,
                        FixedValue3 = SelectedPrice2,
                    };
                    break;
                case Condition.OutsideChannel:
                    alert = new OutsideChannelIndicatorAlert
                    {
                        FixedValue2 = SelectedPrice1,
                        FixedValue3 = SelectedPrice2,
                    };
                    break;
                case Condition.MoveUp:
                    alert = new MoveUpIndicatorAlert
                    {
                        PriceDelta = SelectedPriceDelta.Value,
                        ExpiryBarsAmount = SelectedBarsExpiry.Value,
                    };
                    break;
                case Condition.MoveDown:
                    alert = new MoveDownIndicatorAlert
                    {
                        PriceDelta = SelectedPriceDelta.Value,
                        ExpiryBarsAmount = SelectedBarsExpiry.Value,
                    };
                    break;
                // The percentage is stored as a ratio, so 2.5 becomes 0.025; SetAlertsValues
                // multiplies it back by 100.
                case Condition.MoveUpPercent:
                    alert = new MoveUpPercentIndicatorAlert
                    {
                        PriceRatio = SelectedPricePercent.Value / 100,
                        ExpiryBarsAmount = SelectedBarsExpiry.Value,
                    };
                    break;
                case Condition.MoveDownPercent:
                    alert = new MoveDownPercentIndicatorAlert
                    {
                        PriceRatio = SelectedPricePercent.Value / 100,
                        ExpiryBarsAmount = SelectedBarsExpiry.Value,
                    };
                    break;
                default:
                    throw new NotImplementedException();
            }
            // A symbol alert keeps the symbol name and source; an indicator alert keeps the
            // selected entry's indicator object.
            alert.IsSymbolAlert = SelectedSeries.IsSymbol;
            if (alert.IsSymbolAlert)
            {
                alert.SymbolSource = _symbolSource;
                alert.Symbol = SelectedSeries.Name;
            }
            else
                alert.Indicator = SelectedSeries.Object;

            bool isFixedValue;
            CustomIndicator indicator;
            // Operand 1 fills the alert's second value slot and operand 2 its third.
            SetAlertValueOrSeries(SelectedValuesType1, out isFixedValue, SelectedSubSeries1, out indicator);
            alert.IsFixedValue2 = isFixedValue;
            alert.Indicator2 = indicator;

            bool isFixedValue3;
            CustomIndicator indicator3;
            SetAlertValueOrSeries(SelectedValuesType2, out isFixedValue3, SelectedSubSeries2, out indicator3);
            alert.IsFixedValue3 = isFixedValue3;
            alert.Indicator3 = indicator3;

            // Display names: the watched series name is stored only for indicator alerts, and each
            // operand gets its sub-series or indicator name, or null when it is a fixed value.
            if (!alert.IsSymbolAlert)
                alert.IndicatorSeriesName = SelectedSeries.Name;
            alert.IndicatorSeriesName2 = GetSeriesIndicatorName(SelectedValuesType1, SelectedSubSeries1);
            alert.IndicatorSeriesName3 = GetSeriesIndicatorName(SelectedValuesType2, SelectedSubSeries2);
            alert.Trigger = SelectedTrigger;
            return alert;
        }

        /// <summary>
        /// Returns null for a null selection or the fixed-value entry, whose Object is null.
        /// Otherwise it returns the sub-series name, falling back to the entry's indicator name
        /// when no sub-series is chosen.
        /// </summary>
        private static string GetSeriesIndicatorName(ValueTypeViewModel selectedValuesType, CustomIndicator selectedSubSeries)
        {
            var isSeries = selectedValuesType != null && selectedValuesType.Object is CustomCalculatedIndicator;
            return isSeries ? selectedSubSeries != null ? selectedSubSeries.Name : selectedValuesType.Object.Name : null;
        }

        /// <summary>
        /// The fixed-value entry, compared by reference, gives isFixedValue true and a null
        /// indicator. Any other entry gives false, plus selectedSubSeries when it is set, or
        /// otherwise the entry's Object.
        /// </summary>
        public static void SetAlertValueOrSeries(ValueTypeViewModel selectedValuesType, out bool isFixedValue, CustomIndicator selectedSubSeries, out CustomIndicator indicator)
        {
            indicator = null;
            var isValue = ValueViewModel == selectedValuesType;
            isFixedValue = isValue;
            if (!isValue)
            {
                if (selectedSubSeries == null)
                    indicator = selectedValuesType.Object;
                else
                    indicator = selectedSubSeries;
            }
        }

        /// <summary>
        /// Restores the move-condition parameters from an edited alert, turning a stored ratio back
        /// into a percentage (0.025 becomes 2.5).
        /// </summary>
        public override void SetAlertsValues(Alert modifiedAlert)
        {
            modifiedAlert.IsOfType<MoveUpIndicatorAlert>(alert =>
            {
                SelectedPriceDelta = alert.PriceDelta;
                SelectedBarsExpiry = alert.ExpiryBarsAmount;
            }).IsOfType<MoveDownIndicatorAlert>(alert =>
            {
                SelectedPriceDelta = alert.PriceDelta;
                SelectedBarsExpiry = alert.ExpiryBarsAmount;
            }).IsOfType<MoveUpPercentIndicatorAlert>(alert =>
            {
                SelectedPricePercent = alert.PriceRatio * 100;
                SelectedBarsExpiry = alert.ExpiryBarsAmount;
            }).IsOfType<MoveDownPercentIndicatorAlert>(alert =>
            {
                SelectedPricePercent = alert.PriceRatio * 100;
                SelectedBarsExpiry = alert.ExpiryBarsAmount;
            });
        }

        /// <summary>
        /// A new indicator series fills unset bounds from its last value; a changed operand
        /// rebuilds that operand's visual state; a changed condition recomputes which operands are
        /// shown and rebuilds both. Comment is then regenerated for every change except those to
        /// the listed names. Comment is among them, so a notification for Comment itself does not
        /// regenerate it.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == SelectedSeriesPropertyName)
            {
                if (SelectedSeries != null && !SelectedSeries.IsSymbol)
                {
                    double? value = null;
                    // Bounds already set are kept; only missing ones take the series' last value,
                    // and a null Values list leaves both alone.
                    var values = SelectedSeries.Object.Values;
                    if (values != null)
                        value = values.LastOrDefault();
                    if (value != null)
                    {
                        if (!SelectedUpperBound.HasValue)
                            SelectedUpperBound = value.Value;
                        if (!SelectedLowerBound.HasValue)
                            SelectedLowerBound = value.Value;
                    }
                }
            }
            else if (propertyName == "SelectedValuesType1")
            {
                InvalidateVisualState1();
            }
            else if (propertyName == "SelectedValuesType2")
            {
                InvalidateVisualState2();
            }
            else if (propertyName == SelectedConditionPropertyName)
            {
                // A condition in neither set hides both operands.
                AreValueAndSeries1Visible = PriceConditions.Union(TunnelsConditions).Contains(SelectedCondition);
                AreValueAndSeries2Visible = TunnelsConditions.Contains(SelectedCondition);
                // Rebuild only operands that already have a selection.
                if (SelectedValuesType1 != null)
                    InvalidateVisualState1();
                if (SelectedValuesType2 != null)
                    InvalidateVisualState2();
            }

            if (propertyName != "SelectedFrequency"
                && propertyName != "HasExpiryDate"
                && propertyName != "SelectedExpiryDateUtc"
                && propertyName != "UseSound"
                && propertyName != "SelectedSound"
                && propertyName != "UseEmail"
                && propertyName != "Comment"
                && propertyName != "SelectedName"
                && propertyName != "SupportedFrequencies")
                Comment = GetComments();
        }

        /// <summary>
        /// Builds "&lt;series&gt; &lt;condition name&gt; &lt;values&gt;". Operand 1 contributes its
        /// fixed price with five decimals, or, when shown, its sub-series or indicator name.
        /// Operand 2 is appended after a comma only when it is shown, and delta, percent and bar
        /// expiry follow when their fields are visible. Example: a fixed 1.2 for a price condition
        /// gives "&lt;series&gt; &lt;condition name&gt; 1.20000".
        /// </summary>
        public string GetComments()
        {
            if (SelectedSeries == null)
                return string.Empty;

            var symbol = SelectedSeries.Name;
            string values = string.Empty;
            if (IsValue1Fixed && SelectedPrice1.HasValue)
                values = SelectedPrice1.Value.ToString("0.00000");
            else if (AreValueAndSeries1Visible)
            {
                if (IsSubSeries1Visible && SelectedSubSeries1 != null)
                    values = SelectedSubSeries1.Name;
                else if (SelectedValuesType1 != null)
                    values = SelectedValuesType1.Name;
            }

            if (AreValueAndSeries2Visible)
            {
                if (IsValue2Fixed && SelectedPrice2.HasValue)
                    values = values + ", " + SelectedPrice2.Value.ToString("0.00000");
                else if (IsSubSeries2Visible && SelectedSubSeries2 != null)
                    values = values + ", " + SelectedSubSeries2.Name;
                else if (SelectedValuesType2 != null)
                    values = values + ", " + SelectedValuesType2.Name;
            }

            if (PriceValueVisibility == Visibility.Visible)
                values = values + ", " + SelectedPriceDelta;
            if (PricePercentVisibility == Visibility.Visible)
                values = values + ", " + SelectedPricePercent;
            if (BarsExpiryVisibility == Visibility.Visible)
                values = values + ", bars expiry - " + SelectedBarsExpiry;

            return string.Format("{0} {1} {2}", symbol, ConditionTypeToStringConverter.ConditionTypeToName[SelectedCondition], values);
        }

        /// <summary>
        /// Fails when the base check fails, when a move condition lacks its delta or percent or its
        /// bar expiry, when an operand the condition uses is fixed but empty, or when no series is
        /// selected.
        /// </summary>
        public override bool Validate()
        {
            if (!base.Validate())
                return false;

            if (SelectedCondition == Condition.MoveDown || SelectedCondition == Condition.MoveUp)
            {
                if (!SelectedPriceDelta.HasValue || !SelectedBarsExpiry.HasValue)
                    return false;
            }
            else if (SelectedCondition == Condition.MoveDownPercent || SelectedCondition == Condition.MoveUpPercent)
            {
                if (!SelectedPricePercent.HasValue || !SelectedBarsExpiry.HasValue)
                    return false;
            }

            // Operands that the condition does not use are not checked, even when they are fixed
            // and empty.
            if (SeriesAlert.SupportValueOrSeriesParam2.Contains(SelectedCondition))
            {
                if (IsValue1Fixed)
                {
                    if (!SelectedPrice1.HasValue)
                        return false;
                }
            }
            if (SeriesAlert.SupportValueOrSeriesParam3.Contains(SelectedCondition))
            {
                if (IsValue2Fixed)
                {
                    if (!SelectedPrice2.HasValue)
                        return false;
                }
            }

            if (SelectedSeries == null)
                return false;
            return true;
        }

        /// <summary>
        /// Copies InvalideValueState's result into operand 1's bound properties; this resets the
        /// sub-series selection to the first entry.
        /// </summary>
        public void InvalidateVisualState1()
        {
            bool isValueFixed;
            bool isValueVisible;
            List<CustomIndicator> subSeries;
            CustomIndicator selectedSubSeries;
            InvalideValueState(SelectedValuesType1, out isValueFixed, out isValueVisible, out subSeries, out selectedSubSeries);
            IsValue1Fixed = isValueFixed;
            IsSubSeries1Visible = isValueVisible;
            SubSeries1 = subSeries;
            SelectedSubSeries1 = selectedSubSeries;
        }

        private void InvalidateVisualState2()
        {
            bool isValueFixed;
            bool isValueVisible;
            List<CustomIndicator> subSeries;
            CustomIndicator selectedSubSeries;
            InvalideValueState(SelectedValuesType2, out isValueFixed, out isValueVisible, out subSeries, out selectedSubSeries);
            IsValue2Fixed = isValueFixed;
            IsSubSeries2Visible = isValueVisible;
            SubSeries2 = subSeries;
            SelectedSubSeries2 = selectedSubSeries;
        }

        /// <summary>
        /// Decides how one operand is shown. The fixed-value entry gives fixed and no sub-series.
        /// An indicator with at least one twin gives not fixed, a visible list made of the
        /// indicator followed by its twins, and the indicator selected; two twins, for example,
        /// make a three-item list. Any other entry, including null or an indicator whose Twins are
        /// null or empty, gives not fixed and no sub-series.
        /// </summary>
        public static void InvalideValueState(ValueTypeViewModel selectedValuesType, out bool isValueFixed, out bool isValueVisible, out List<CustomIndicator> subSeries,
            out CustomIndicator selectedSubSeries)
        {
            if (Equals(ValueViewModel, selectedValuesType))
            {
                isValueFixed = true;
                isValueVisible = false;
                subSeries = null;
                selectedSubSeries = null;
            }
            else
            {
                isValueFixed = false;
                isValueVisible = false;
                var calculatedIndicator = selectedValuesType != null ? (CustomCalculatedIndicator)selectedValuesType.Object : null;
                if (calculatedIndicator != null && calculatedIndicator.Twins != null &&
                    calculatedIndicator.Twins.Count > 0)
                {
                    isValueVisible = true;
                    subSeries = new List<CustomIndicator>() { calculatedIndicator };
                    subSeries.AddRange(calculatedIndicator.Twins);
                    selectedSubSeries = subSeries.FirstOrDefault();
                }
                else
                {
                    isValueVisible = false;
                    subSeries = null;
                    selectedSubSeries = null;
                }
            }
        }
    }

    /// <summary>
    /// One list choice: a symbol (IsSymbol set, Object null), an indicator or twin (Object set), or
    /// the fixed-value entry (neither set).
    /// </summary>
    public class ValueTypeViewModel
    {
        public string Name { get; set; }
        public CustomIndicator Object { get; set; }
        public bool IsSymbol { get; set; }
    }
}
