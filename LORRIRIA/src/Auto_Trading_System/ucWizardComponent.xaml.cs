/*
 * Drives one row of the simple trading-condition editor, made of two object pickers, a condition
 * picker and a next-action picker, and turns their choices into a SimpleScriptRow. Each side gets
 * its own freshly built list of candle fields, candlestick patterns, indicators and values,
 * grouped by category, plus a pattern-only view over the same Item instances. The object handlers
 * keep prevObj1 and prevObj2 as the last accepted choice per side. They open the edit dialog for
 * editable objects and roll back on cancel. They then pair the sides: time on one side forces time
 * on the other, and a pattern placeholder narrows the other side to pattern values while only
 * equality conditions stay enabled. Row loads a saved row into the pickers, GetScriptObject reads
 * the choices back, and handlers are detached around most programmatic selection changes so these
 * rules don't fire twice.
 */
namespace LORRIRIA.Auto_Trading_System
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using LORRIRIA.Classes;
    using LORRIRIA.Classes.TradeScript;
    using ModulusFE;
    using LORRIRIA.Indicators;

    /// <summary>
    /// This component is used to create Trading Conditions using simple mode.
    /// </summary>
    public partial class ucWizardComponent : UserControl
    {
        /// <summary>
        /// Holds the row last assigned through Row; GetScriptObject builds a new row from the
        /// pickers instead of reading this.
        /// </summary>
        private SimpleScriptRow _row;
        /// <summary>
        /// Holds the last accepted left selection. The handlers compare new choices with it,
        /// restore it when an edit dialog is cancelled and read it for the time and pattern rules.
        /// </summary>
        private Item prevObj1;
        private Item prevObj2;
        private readonly AutoTradingAlert _alert;
        /// <summary>
        /// Each side has its own list from a separate GetObjectItemsSource call, so the sides never
        /// hold the same Item or script object, and editing one side's indicator leaves the other
        /// untouched.
        /// </summary>
        private List<Item> _items1;
        private List<Item> _items2;
        /// <summary>
        /// Full views grouped by Item.Category. Categories are contiguous in the list, so grouping
        /// keeps list order and the candle fields stay at indexes 0 to 5 (OPEN, HIGH, LOW, CLOSE,
        /// VOLUME, TIME), as the handlers' SelectedIndex values expect.
        /// </summary>
        private ListCollectionView _collectionView1;
        private ListCollectionView _collectionView2;
        /// <summary>
        /// Pattern-only views over the same Item instances as the matching side's full list; they
        /// become a picker's ItemsSource while the pair is in pattern mode.
        /// </summary>
        private ListCollectionView _cspCollectionView1;
        private ListCollectionView _cspCollectionView2;

        /// <summary>
        /// Gets or sets the element contained in this component.
        /// </summary>
        public SimpleScriptRow Row
        {
            get { return this._row; }
            set
            {
                this._row = value;

                // Matches by Obj.Name and takes the first hit; when nothing matches, that picker
                // keeps its current selection.
                var obj1Item = this._items1.FirstOrDefault(p => p.Obj.Name.Equals(this._row.Obj1.Name));
                var obj2Item = this._items2.FirstOrDefault(p => p.Obj.Name.Equals(this._row.Obj2.Name));

                // Detaching the handlers means loading a row opens no dialog and applies no time
                // or pattern pairing; ValidateCandleStickConditions is not run here, so condition
                // enabling and view narrowing stay as they were.
                this.cbxObject1.SelectionChanged -= this.CbxObject1_OnSelectionChanged;
                this.cbxObject2.SelectionChanged -= this.CbxObject2_OnSelectionChanged;

                if (obj1Item != null)
                {
                    // The row's own object replaces the template, so its stored settings are shown
                    // and GetScriptObject later hands back this same instance.
                    obj1Item.Obj = this._row.Obj1;
                    this.cbxObject1.SelectedItem = obj1Item;
                    // Updated by hand because the detached handler cannot do it.
                    this.prevObj1 = this.cbxObject1.SelectedItem as Item;
                }
                if (obj2Item != null)
                {
                    obj2Item.Obj = this._row.Obj2;
                    this.cbxObject2.SelectedItem = obj2Item;
                    this.prevObj2 = this.cbxObject2.SelectedItem as Item;
                }

                this.cbxObject1.SelectionChanged += this.CbxObject1_OnSelectionChanged;
                this.cbxObject2.SelectionChanged += this.CbxObject2_OnSelectionChanged;

                // Condition and next-action items carry their enum value in Tag, so matching is by
                // Tag, not by displayed text; without a match the current selection stays.
                foreach (var item in this.cbxCondition.Items)
                {
                    if ((EConditionTypes) ((ComboBoxItem) item).Tag == this._row.Condition)
                    {
                        this.cbxCondition.SelectedItem = item;
                        break;
                    }
                }

                foreach (var item in this.cbxAnd.Items)
                {
                    if ((ENextActionTypes) ((ComboBoxItem) item).Tag == this._row.NextAction)
                    {
                        this.cbxAnd.SelectedItem = item;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when the user selects AND OR or -
        /// </summary>
        public event EventHandler<EventArgs<bool>> OnNewScript;

        /// <summary>
        /// Occur when the the script changed.
        /// </summary>
        public event EventHandler<EventArgs> ScriptChanged;

        /// <summary>
        /// Raised after a confirmed edit, an accepted object change or any condition change.
        /// </summary>
        protected virtual void OnScriptChanged()
        {
            if (ScriptChanged != null)
                ScriptChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ucWizardComponent"/> class.
        /// </summary>
        public ucWizardComponent(AutoTradingAlert alert)
        {
            // The pickers come from InitializeComponent, so it must run before InitalizeComboBoxes
            // fills them.
            this.InitializeComponent();
            this.InitalizeComboBoxes();
            this._alert = alert;
        }

        /// <summary>
        /// Returns null until both objects and a condition are selected. The next action is read
        /// unchecked, since cbxAnd has an item selected from initialization on.
        /// </summary>
        public SimpleScriptRow GetScriptObject()
        {
            var obj1 = this.cbxObject1.SelectedItem as Item;
            var obj2 = this.cbxObject2.SelectedItem as Item;
            var conditionTag = this.cbxCondition.SelectedItem as ComboBoxItem;

            if (obj1 == null || obj2 == null || conditionTag == null)
                return null;

            var next = (ENextActionTypes) ((ComboBoxItem) this.cbxAnd.SelectedItem).Tag;
            var condition = (EConditionTypes) ((ComboBoxItem) this.cbxCondition.SelectedItem).Tag;

            // Passes the selected Items' own Obj instances to the new row.
            return new SimpleScriptRow(obj1.Obj, obj2.Obj, condition, next);
        }

        private void InitalizeComboBoxes()
        {
            this._items1 = this.GetObjectItemsSource();
            // Each GetObjectItemsSource call overwrites both pattern views. Saving and restoring
            // the first call's left view pairs _cspCollectionView1 with _items1 and
            // _cspCollectionView2 with _items2. An Item picked in a pattern view is therefore the
            // same instance as in that side's full list.
            var cspView1 = this._cspCollectionView1;
            this._items2 = this.GetObjectItemsSource();
            this._cspCollectionView1 = cspView1;

            this._collectionView1 = new ListCollectionView(this._items1);
            this._collectionView1.GroupDescriptions.Add(new PropertyGroupDescription("Category"));
            this._collectionView2 = new ListCollectionView(this._items2);
            this._collectionView2.GroupDescriptions.Add(new PropertyGroupDescription("Category"));

            this.cbxObject1.ItemsSource = this._collectionView1;
            this.cbxObject2.ItemsSource = this._collectionView2;


            // Different defaults per side: index 0 is OPEN and index 1 is HIGH.
            this.cbxObject1.SelectedIndex = 0;
            this.cbxObject2.SelectedIndex = 1;

            // Both prevObj fields must be set before the handlers are attached, because the
            // handlers dereference them on the first change.
            this.prevObj1 = this.cbxObject1.SelectedItem as Item;
            this.prevObj2 = this.cbxObject2.SelectedItem as Item;

            this.cbxObject1.SelectionChanged += this.CbxObject1_OnSelectionChanged;
            this.cbxObject2.SelectionChanged += this.CbxObject2_OnSelectionChanged;


            // One ComboBoxItem per enum value: the description is the shown text, and Tag keeps
            // the value for the Row setter and GetScriptObject.
            var list = Enum.GetValues(typeof(EConditionTypes));
            foreach (var item in list)
                this.cbxCondition.Items.Add(new ComboBoxItem()
                                            {
                                                Content = GetEnumDescription(item),
                                                Tag = item
                                            });

            this.cbxCondition.SelectedIndex = 0;
            list = Enum.GetValues(typeof(ENextActionTypes));
            foreach (var item in list)
                this.cbxAnd.Items.Add(new ComboBoxItem()
                                      {
                                          Content = GetEnumDescription(item),
                                          Tag = item
                                      });
            this.cbxAnd.SelectedIndex = 0;
        }

        /// <summary>
        /// Builds a fresh list per call in this order: six candle fields (indexes 0 to 5), 29
        /// candlestick pattern values (6 to 34), the allowed indicators sorted by name, then four
        /// value entries. Both pattern-only views are overwritten as a side effect.
        /// </summary>
        private List<Item> GetObjectItemsSource()
        {
            var list = new List<Item>()
                       {
                           new Item() {Obj = new CandlestickValueTS("LONG_BODY"), Category = "Candlestick"},
                           new Item() {Obj = new CandlestickValueTS("DOJI"), Category = "Candlestick"},
                           new Item() {Obj = new CandlestickValueTS("HAMMER"), Category = "Candlestick"},
                           new Item() {Obj = new CandlestickValueTS("HARAMI"), Category = "Candlestick"},
                           new Item() {Obj = new CandlestickValueTS("STAR"), Category = "Candlestick"},
                           new Item() {Obj = new CandlestickValueTS("DOJI_STAR"), Category = "Candlestick"},
                           new Item() {Obj = new CandlestickValueTS("MORNING_STAR"), Category = "Candlestick"},
                           new Item() {Obj = new CandlestickValueTS("EVENING_STAR"), Category = "Candlestick"},
                           new Item() {Obj = new CandlestickValueTS("PIERCING_LINE"), Category = "Candlestick"},
                           new Item() {Obj = new CandlestickValueTS("BULLISH_ENGULFING_LINE"), Category = "Candlestick"},
                           new Item() {Obj = new CandlestickValueTS("HANGING_MAN"), Category = "Candlestick"},
                           new Item() {Obj = new CandlestickValueTS("DARK_CLOUD_COVER"), Category = "Candlestick"},
                           new Item() {Obj = new CandlestickValueTS("BEARISH_ENGULFING_LINE"), Category = "Candlestick"},
                           new Item() {Obj = new CandlestickValueTS("BEARISH_DOJI_STAR"), Category = "Candlestick"},
                           new Item() {Obj = new CandlestickValueTS("BEARISH_SHOOTING_STAR"), Category = "Candlestick"},
                           new Item() {Obj = new CandlestickValueTS("SPINNING_TOPS"), Category = "Candlestick"},
                           new Item() {Obj = new CandlestickValueTS("HARAMI_CROSS"), Category = "Candlestick"},
                           new Item() {Obj = new CandlestickValueTS("BULLISH_TRISTAR"), Category = "Candlestick"},
                           new Item() {Obj = new CandlestickValueTS("THREE_WHITE_SOLDIERS"), Category = "Candlestick"},
                           new Item() {Obj = new CandlestickValueTS("THREE_BLACK_CROWS"), Category = "Candlestick"},
                           new Item() {Obj = new CandlestickValueTS("ABANDONED_BABY"), Category = "Candlestick"},
                           new Item() {Obj = new CandlestickValueTS("BULLISH_UPSIDE_GAP"), Category = "Candlestick"},
                           new Item() {Obj = new CandlestickValueTS("BULLISH_HAMMER"), Category = "Candlestick"},
                           new Item() {Obj = new CandlestickValueTS("BULLISH_KICKING"), Category = "Candlestick"},
                           new Item() {Obj = new CandlestickValueTS("BEARISH_KICKING"), Category = "Candlestick"},
                           new Item() {Obj = new CandlestickValueTS("BEARISH_BELT_HOLD"), Category = "Candlestick"},
                           new Item() {Obj = new CandlestickValueTS("BULLISH_BELT_HOLD"), Category = "Candlestick"},
                           new Item() {Obj = new CandlestickValueTS("BEARISH_TWO_CROWS"), Category = "Candlestick"},
                           new Item() {Obj = new CandlestickValueTS("BULLISH_MATCHING_LOW"), Category = "Candlestick"},
                       };


            // ToList gives each pattern-only view its own list, so the two views do not share
            // filtering or currency. The views hold only the candlestick pattern values. The
            // second call to this method replaces the views made by the first; InitalizeComboBoxes
            // keeps the first call's left view, built from the left list's items.
            this._cspCollectionView1 = new ListCollectionView(list.ToList());
            this._cspCollectionView2 = new ListCollectionView(list.ToList());

            var list2 = new List<Item>()
                                 {
                                     new Item()
                                     {
                                         Obj = new CandleTS("OPEN"),
                                         Category = "Candles"
                                     },
                                     new Item()
                                     {
                                         Obj = new CandleTS("HIGH"),
                                         Category = "Candles"
                                     },
                                     new Item()
                                     {
                                         Obj = new CandleTS("LOW"),
                                         Category = "Candles"
                                     },
                                     new Item()
                                     {
                                         Obj = new CandleTS("CLOSE"),
                                         Category = "Candles"
                                     },
                                     new Item()
                                     {
                                         Obj = new CandleTS("VOLUME"),
                                         Category = "Candles"
                                     },
                                     new Item()
                                     {
                                         Obj = new CandleTS("TIME"),
                                         Category = "Candles"
                                     }
                                 };
            // The same pattern Item instances go into this list and into the pattern-only views,
            // so an item chosen in one view is found by reference in the other.
            list2.AddRange(list);
            var indicators = GetIndicators();
            foreach (var indicator in indicators)
                list2.Add(new Item()
                          {
                              Obj = indicator,
                              Category = "Indicators"
                          });

            // The fixed value is constructed with 0, and the time entry can be edited through
            // ModifyItem; the CandlestickTS entry is the placeholder that pairs with a pattern
            // value on the other side.
            list2.Add(new Item()
                      {
                          Obj = new FixedValueTS(0),
                          Category = "Values"
                      });
            list2.Add(new Item()
                      {
                          Obj = new CurrentValueTS("CLOSE"),
                          Category = "Values"
                      });
            list2.Add(new Item()
                      {
                          Obj = new TimeTS(),
                          Category = "Values"
                      });
            list2.Add(new Item()
                      {
                          Obj = new CandlestickTS("CandlestickPattern()"),
                          Category = "Values"
                      });

            return list2;
        }

        /// <summary>
        /// Returns the first DescriptionAttribute text on the enum member, or the member name when
        /// it has none; only attributes declared on the field itself count, since inherit is false.
        /// </summary>
        public static string GetEnumDescription(object value)
        {
            var fi = value.GetType().GetField(value.ToString());

            var attributes = (System.ComponentModel.DescriptionAttribute[]) fi.GetCustomAttributes(typeof (System.ComponentModel.DescriptionAttribute), false);

            if (attributes.Length > 0)
                return attributes[0].Description;

            return value.ToString();
        }

        /// <summary>
        /// Turns the charting library's indicator table into script objects for the pickers,
        /// keeping only types listed in IndicatorToTSHelper.AllowedIndicators.
        /// </summary>
        private List<IndicatorTS> GetIndicators()
        {
            var indicatorsLs = new List<IndicatorTS>();
            foreach (var i in ModulusFE.StockChartX_IndicatorsParameters.Indicators)
            {
                if (!IndicatorToTSHelper.AllowedIndicators.Contains(i.IndicatorType))
                    continue;

                var parameters = new List<IndicatorParameterEx>();
                foreach (var param in ModulusFE.StockChartX_IndicatorsParameters.GetIndicatorParameters(i.IndicatorType))
                {
                    var type = param.ParameterType;
                    // Library RadioButton parameters are dropped; the only RadioButton entries
                    // left in the result are the MA Type ones added below.
                    if (type == ParameterType.RadioButton)
                        continue;

                    // These option-type parameters are dropped only for the five indicators
                    // listed; other indicators keep them.
                    if (type == ParameterType.HeikinAshiYesNo || type == ParameterType.DisplayTypes || type == ParameterType.FibLineTypes ||
                        type == ParameterType.BOPSmoothingTypes || type == ParameterType.IndexBasedOn)
                    {
                        if (i.IndicatorType == IndicatorType.HeikenAshi || i.IndicatorType == IndicatorType.FibRetracements || i.IndicatorType == IndicatorType.StochasticsFast ||
                            i.IndicatorType == IndicatorType.BalanceOfPower || i.IndicatorType == IndicatorType.ModFastStochasticsPDS)
                            continue;
                    }

                    parameters.Add(new IndicatorParameterEx()
                                   {
                                       Name = param.Name,
                                       ParameterType = type,
                                       ValueType = param.ValueType,
                                       DefaultValue = param.DefaultValue
                                   });

                    // An MA Type choice defaulting to simple moving average is inserted right
                    // after the signal-line smoothing of MACD and the smoothing of the
                    // moving-lines gap oscillator and index chart, so it follows that parameter in
                    // order.
                    if ((i.IndicatorType == IndicatorType.MACD && type == ParameterType.SignalLineSmoothing) ||
                        (i.IndicatorType == IndicatorType.MovingLinesGapOscillator && type == ParameterType.Smoothing) ||
                        (i.IndicatorType == IndicatorType.IndexChart && type == ParameterType.Smoothing)
                        )
                        parameters.Add(new IndicatorParameterEx()
                                       {
                                           Name = "MA Type",
                                           ParameterType = ParameterType.RadioButton,
                                           ValueType = typeof (IndicatorType),
                                           DefaultValue = IndicatorType.SimpleMovingAverage
                                       });
                }

                List<string> seriesList;
                // Indicators with named output series yield one entry per series, each constructed
                // with the same parameters list object; the rest yield one entry with an empty
                // series name.
                if (IndicatorToTSHelper.Series.TryGetValue(i.IndicatorType, out seriesList))
                {
                    for (var j = 0; j < seriesList.Count; j++)
                    {
                        var name = seriesList[j];
                        indicatorsLs.Add(new IndicatorTS(parameters, i.IndicatorType, name, SeriesDefinition.GetDefinedSeries(i.IndicatorType)));
                    }
                }
                else
                    indicatorsLs.Add(new IndicatorTS(parameters, i.IndicatorType, string.Empty, SeriesDefinition.GetDefinedSeries(i.IndicatorType)));
            }
            // Sorts by name, case-insensitive and culture-invariant; List.Sort is unstable, so
            // entries with equal names may come out in any order.
            indicatorsLs.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase));
            return indicatorsLs;
        }

        /// <summary>
        /// Re-edits the current left object; ModifyItem's result is ignored here because the
        /// selection itself does not change.
        /// </summary>
        private void ModifyObj1_OnClick(object sender, MouseButtonEventArgs e)
        {
            var item = this.cbxObject1.SelectedItem as Item;
            if (item == null)
                return;
            this.ModifyItem(item);
        }

        /// <summary>
        /// Same as ModifyObj1_OnClick, but for the right picker.
        /// </summary>
        private void ModifyObj2_OnClick(object sender, MouseButtonEventArgs e)
        {
            var item = this.cbxObject2.SelectedItem as Item;
            if (item == null)
                return;
            this.ModifyItem(item);
        }

        /// <summary>
        /// Opens the edit dialog for indicator, fixed value and time objects and returns true only
        /// when it is confirmed. Other types return false with no dialog, which the selection
        /// handlers treat as an accepted choice rather than a cancel.
        /// </summary>
        private bool ModifyItem(Item item)
        {
            if (!(item.Obj is IndicatorTS) && !(item.Obj is FixedValueTS) && !(item.Obj is TimeTS))
                return false;
            // IndicatorPropertyEditor.Series is static, so it is reset to these five current-data
            // series before every dialog.
            IndicatorPropertyEditor.Series = new List<Series>()
                                             {
                                                 new Series("OPEN", SeriesTypeEnum.CurrentData, SeriesTypeOHLC.OHLC, null),
                                                 new Series("HIGH", SeriesTypeEnum.CurrentData, SeriesTypeOHLC.OHLC, null),
                                                 new Series("LOW", SeriesTypeEnum.CurrentData, SeriesTypeOHLC.OHLC, null),
                                                 new Series("CLOSE", SeriesTypeEnum.CurrentData, SeriesTypeOHLC.OHLC, null),
                                                 new Series("VOLUME", SeriesTypeEnum.CurrentData, SeriesTypeOHLC.OHLC, null)
                                             };

            var wnd = new wndModifyObject(item.Obj);
            // A null dialog result counts as cancelled.
            if (!(wnd.ShowDialog() ?? false))
                return false;
            var indicatorTs = item.Obj as IndicatorTS;
            // Only indicators get InvalidatePropertys after an edit; fixed and time values go
            // straight to ScriptChanged.
            if (indicatorTs != null)
                indicatorTs.InvalidatePropertys();
            this.OnScriptChanged();

            return true;
        }

        /// <summary>
        /// OnNewScript carries true for any next-action choice whose text, the GetEnumDescription
        /// result, is not "-", compared case-insensitively.
        /// </summary>
        private void CbxAnd_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var and = (ComboBoxItem) this.cbxAnd.SelectedItem;

            if (this.OnNewScript != null && and.Content != null)
                this.OnNewScript(this, new EventArgs<bool>(!and.Content.ToString().Equals("-", StringComparison.InvariantCultureIgnoreCase)));
        }

        /// <summary>
        /// Runs for user changes to the left picker and for programmatic ones made while the
        /// handler is attached.
        /// </summary>
        private void CbxObject1_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Item newItem = cbxObject1.SelectedItem as Item;
            // Item does not override Equals, so this is a reference check. Restoring prevObj1
            // below raises this event again with that same instance, and this check ends that
            // second pass.
            if (newItem != null && !newItem.Equals(prevObj1))
            {
                // True when the left side leaves the placeholder for something that is neither a
                // placeholder nor a pattern value; ValidateCandleStickConditions then does not pin
                // the right back to the placeholder.
                var oldCase = this.prevObj1.Obj is CandlestickTS && !(newItem.Obj is CandlestickTS) && !(newItem.Obj is CandlestickValueTS);
                // An editable object whose dialog is cancelled is rolled back; a non-editable one
                // is accepted as chosen.
                if (!(ModifyItem(newItem)))
                {
                    //handle cases for the who are cancelled
                    if (newItem.Obj is IndicatorTS || newItem.Obj is FixedValueTS || newItem.Obj is TimeTS)
                        this.cbxObject1.SelectedItem = this.prevObj1;
                    else
                        this.prevObj1 = newItem;
                }
                else
                {
                    this.prevObj1 = newItem;
                }


                // A side counts as time if it is a TimeTS value or its script text is exactly
                // TIME, as for the TIME candle field. Example: the left becomes a TimeTS while the
                // right shows HIGH, so the right jumps to index 5, TIME. If the left leaves time
                // while the right is TIME, the right goes back to index 0, OPEN.
                var time1 = this.prevObj1.Obj is TimeTS || prevObj1.Obj.Script.Equals("TIME", StringComparison.InvariantCulture);
                var time2 = this.prevObj2.Obj is TimeTS || prevObj2.Obj.Script.Equals("TIME", StringComparison.InvariantCulture);

                if (time1 && !time2)
                {
                    // The right handler is detached so the forced change opens no dialog, and
                    // prevObj2 is updated by hand; the full view is restored first because index 5
                    // means TIME only there.
                    this.cbxObject2.SelectionChanged -= CbxObject2_OnSelectionChanged;
                    if (!cbxObject2.ItemsSource.Equals(_collectionView2))
                    {
                        cbxObject2.ItemsSource = _collectionView2;
                    }
                    cbxObject2.SelectedIndex = 5;
                    cbxObject2.SelectionChanged += CbxObject2_OnSelectionChanged;
                    this.prevObj2 = cbxObject2.SelectedItem as Item;
                }
                else if (!time1 && time2)
                {
                    this.cbxObject2.SelectionChanged -= CbxObject2_OnSelectionChanged;
                    if (!cbxObject2.ItemsSource.Equals(_collectionView2))
                    {
                        cbxObject2.ItemsSource = _collectionView2;
                    }
                    cbxObject2.SelectedIndex = 0;
                    cbxObject2.SelectionChanged += CbxObject2_OnSelectionChanged;
                    this.prevObj2 = cbxObject2.SelectedItem as Item;
                }

                // Runs once both prevObj fields are final, so it sees the settled pair.
                this.ValidateCandleStickConditions(oldCase);

                this.OnScriptChanged();
            }
        }

        /// <summary>
        /// Mirrors the left handler with the sides swapped; here time1 describes the right side and
        /// time2 the left.
        /// </summary>
        private void CbxObject2_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Item newItem = cbxObject2.SelectedItem as Item;
            if (newItem != null && !newItem.Equals(prevObj2))
            {
                // Unlike the left handler, this is true even when the new right choice is a
                // pattern value.
                var oldCase = this.prevObj2.Obj is CandlestickTS && !(newItem.Obj is CandlestickTS);
                if (!(ModifyItem(newItem)))
                {
                    //handle cases for the who are cancelled
                    if (newItem.Obj is IndicatorTS || newItem.Obj is FixedValueTS || newItem.Obj is TimeTS)
                        this.cbxObject2.SelectedItem = this.prevObj2;
                    else
                        this.prevObj2 = newItem;
                }
                else
                {
                    this.prevObj2 = newItem;
                }

                var time1 = this.prevObj2.Obj is TimeTS;
                if (!time1)
                    time1 = prevObj2.Obj.Script.Equals("TIME", StringComparison.InvariantCulture);
                var time2 = this.prevObj1.Obj is TimeTS;
                if (!time2)
                    time2 = prevObj1.Obj.Script.Equals("TIME", StringComparison.InvariantCulture);

                if (time1 && !time2)
                {
                    // Same pairing as in the left handler: the left is forced to TIME (index 5) or
                    // back to OPEN (index 0), with its handler detached.
                    this.cbxObject1.SelectionChanged -= CbxObject1_OnSelectionChanged;
                    if (!cbxObject1.ItemsSource.Equals(_collectionView1))
                    {
                        cbxObject1.ItemsSource = _collectionView1;
                    }
                    cbxObject1.SelectedIndex = 5;
                    cbxObject1.SelectionChanged += CbxObject1_OnSelectionChanged;
                    this.prevObj1 = cbxObject1.SelectedItem as Item;
                }
                else if (!time1 && time2)
                {
                    this.cbxObject1.SelectionChanged -= CbxObject1_OnSelectionChanged;
                    if (!cbxObject1.ItemsSource.Equals(_collectionView1))
                    {
                        cbxObject1.ItemsSource = _collectionView1;
                    }
                    cbxObject1.SelectedIndex = 0;
                    cbxObject1.SelectionChanged += CbxObject1_OnSelectionChanged;
                    this.prevObj1 = cbxObject1.SelectedItem as Item;
                }

                this.ValidateCandleStickConditions(oldCase);

                this.OnScriptChanged();
            }
        }

        /// <summary>
        /// With no placeholder or pattern value on either side, every condition is enabled and the
        /// views are left alone. Otherwise only Equals and NotEquals stay enabled and each side is
        /// checked. A placeholder narrows the other side to pattern values. A pattern value, unless
        /// cancelCSP, narrows its own side and selects the placeholder on the other. Anything else
        /// restores the other side's full view at index 0.
        /// </summary>
        private void ValidateCandleStickConditions(bool cancelCSP)
        {
            if (this.prevObj1.Obj is CandlestickTS || this.prevObj1.Obj is CandlestickValueTS ||
                this.prevObj2.Obj is CandlestickTS || this.prevObj2.Obj is CandlestickValueTS)
            {
                foreach (var item in this.cbxCondition.Items)
                {
                    var cbx = item as ComboBoxItem;
                    if (cbx != null && !cbx.Tag.Equals(EConditionTypes.Equals) && !cbx.Tag.Equals(EConditionTypes.NotEquals))
                        cbx.IsEnabled = false;
                }
            }
            else
            {
                foreach (var item in this.cbxCondition.Items)
                {
                    var cbx = item as ComboBoxItem;
                    if (cbx != null)
                        cbx.IsEnabled = true;
                }
                return;
            }
            if (this.prevObj1.Obj is CandlestickTS)
            {
                // Assigned with the right handler attached; any selection change this causes
                // reaches that handler, which ignores a null selection.
                this.cbxObject2.ItemsSource = _cspCollectionView2;
            }
            else if (this.prevObj1.Obj is CandlestickValueTS && !cancelCSP)
            {
                // Swapped with the left handler detached, so the change of source is not handled
                // as a new choice.
                if (!cbxObject1.ItemsSource.Equals(_cspCollectionView1))
                {
                    this.cbxObject1.SelectionChanged -= CbxObject1_OnSelectionChanged;
                    this.cbxObject1.ItemsSource = _cspCollectionView1;
                    this.cbxObject1.SelectionChanged += CbxObject1_OnSelectionChanged;
                }

                if (!cbxObject2.ItemsSource.Equals(_collectionView2))
                {
                    this.cbxObject2.SelectionChanged -= CbxObject2_OnSelectionChanged;
                    this.cbxObject2.ItemsSource = _collectionView2;
                    this.cbxObject2.SelectionChanged += CbxObject2_OnSelectionChanged;
                    // Set after the handler is reattached, so selecting OPEN goes through the
                    // right handler and updates prevObj2.
                    this.cbxObject2.SelectedIndex = 0;
                }
                // Selects the first placeholder in the right list. The right handler is attached,
                // so it records the placeholder in prevObj2 and calls this method again.
                foreach (var i in cbxObject2.Items)
                    if (((Item) i).Obj is CandlestickTS)
                    {
                        cbxObject2.SelectedItem = i;
                        break;
                    }
            }
            else if (!cbxObject2.ItemsSource.Equals(_collectionView2))
            {
                this.cbxObject2.SelectionChanged -= CbxObject2_OnSelectionChanged;
                this.cbxObject2.ItemsSource = _collectionView2;
                this.cbxObject2.SelectionChanged += CbxObject2_OnSelectionChanged;
                this.cbxObject2.SelectedIndex = 0;
            }
            // These right-side checks read prevObj2 as the handler calls above may have just
            // updated it.
            if (this.prevObj2.Obj is CandlestickTS)
            {
                this.cbxObject1.ItemsSource = _cspCollectionView1;
            }
            else if (this.prevObj2.Obj is CandlestickValueTS && !cancelCSP)
            {
                if (!cbxObject2.ItemsSource.Equals(_cspCollectionView2))
                {
                    this.cbxObject2.SelectionChanged -= CbxObject2_OnSelectionChanged;
                    this.cbxObject2.ItemsSource = _cspCollectionView2;
                    this.cbxObject2.SelectionChanged += CbxObject2_OnSelectionChanged;
                }
                if (!cbxObject1.ItemsSource.Equals(_collectionView1))
                {
                    this.cbxObject1.SelectionChanged -= CbxObject1_OnSelectionChanged;
                    this.cbxObject1.ItemsSource = _collectionView1;
                    this.cbxObject1.SelectionChanged += CbxObject1_OnSelectionChanged;
                    this.cbxObject1.SelectedIndex = 0;
                }
                foreach (var i in cbxObject1.Items)
                    if (((Item) i).Obj is CandlestickTS)
                    {
                        cbxObject1.SelectedItem = i;
                        break;
                    }
            }
            else if (!cbxObject1.ItemsSource.Equals(_collectionView1))
            {
                this.cbxObject1.SelectionChanged -= CbxObject1_OnSelectionChanged;
                this.cbxObject1.ItemsSource = _collectionView1;
                this.cbxObject1.SelectionChanged += CbxObject1_OnSelectionChanged;
                this.cbxObject1.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// A condition change counts as a script change; the object pickers are not touched.
        /// </summary>
        private void CbxCondition_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.OnScriptChanged();
        }
    }
}
