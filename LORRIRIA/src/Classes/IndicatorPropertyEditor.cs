/*
 * Builds a property-grid editor for a list of indicator parameters and writes the edited values
 * back into that same list. GetEditor lays out one grid row per parameter, with the name caption
 * in the first column. The second column holds either a combo box (moving-average kinds, custom
 * prices and price series) or the grid's default editor, given ranges for periods, percents and
 * similar kinds. Each input control carries a TagData with its list index, value type and
 * parameter kind, and GetValue reads every tagged control back through those tags. The static
 * Series list and Symbol string must be set before GetEditor runs, because series combos are
 * filled from Series and symbol fields show Symbol.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using LORRIRIA.PropertyGrid;
using ModulusFE;
using Xceed.Wpf.Toolkit;

namespace LORRIRIA.Classes
{
    public class IndicatorPropertyEditor : ICustomEditor
    {
        /// <summary>
        /// _grid, _collection and _valueFromEditor are set by GetEditor and read by GetValue, so
        /// GetValue must only be called after GetEditor.
        /// </summary>
        private Grid _grid;
        private List<IndicatorParameterEx> _collection;
        private GetValueFromEditor _valueFromEditor;

        /// <summary>
        /// Series names already picked as fallback selections during one GetEditor pass. This lets
        /// several series combos without a matching current value get different sources. The list
        /// is cleared at the end of each pass.
        /// </summary>
        List<string> _sourcesInUsage = new List<string>();

        /// <summary>
        /// Raised once when the grid loads and on each combo selection change. Numeric and text
        /// editors from defaulEditor are not hooked to it here.
        /// </summary>
        public event RoutedEventHandler OnDataChanged;

        #region data

       

        /// <summary>
        /// Display text for each moving-average kind offered in MovingAverageMethod and
        /// MovingAverageType combos. The key is stored in each item's Tag and read back by
        /// GetValue.
        /// </summary>
        private readonly Dictionary<IndicatorType, string> MAType = new Dictionary<IndicatorType, string>()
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
        /// Display text for each custom price kind shown in CustomPrice combos, with the enum key
        /// kept in the item Tag.
        /// </summary>
        private readonly Dictionary<CustomPriceType, string> _customPrices = new Dictionary<CustomPriceType, string>()
        {
            {CustomPriceType.Open, "OPEN"},
            {CustomPriceType.High, "HIGH"},
            {CustomPriceType.Low, "LOW"},
            {CustomPriceType.Close, "CLOSE"},
            {CustomPriceType.Median, "MEDIAN"},
            {CustomPriceType.Typical, "TYPICAL"},
            {CustomPriceType.Weighted, "WEIGHTED"}
        };


        #endregion

        /// <summary>
        /// Creates a fresh grid and keeps the list itself as _collection, so GetValue edits the
        /// caller's objects. value must be a List&lt;IndicatorParameterEx&gt;; parseObject is not
        /// used here.
        /// </summary>
        public FrameworkElement GetEditor(object value, GetDefaulEditor defaulEditor, GetValueFromEditor valueFromEditor, ParseObject parseObject, string uid)
        {
            _grid = new Grid();
            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            _collection = (List<IndicatorParameterEx>)value;
            _valueFromEditor = valueFromEditor;

            for (int i = 0; i < _collection.Count; i++)
            {
                _grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                FrameworkElement control;

                object defaultValue = _collection[i].DefaultValue;
                ParameterType parameterType = _collection[i].ParameterType;

                // These parameter kinds take a value from a fixed set, so they get a combo box
                // instead of the default editor.
                if ((parameterType == ParameterType.MovingAverageMethod)
                        || (parameterType == ParameterType.MovingAverageType)
                        || (parameterType == ParameterType.BaseSeries)
                        || (parameterType == ParameterType.ChartSeries)
                        || (parameterType == ParameterType.HighSeries)
                        || (parameterType == ParameterType.LowSeries)
                        || (parameterType == ParameterType.CustomPrice)
                        || (parameterType == ParameterType.VolumeSeries))
                {
                    control = new ComboBox
                        {
                            Uid = uid
                        };

                    if ((parameterType == ParameterType.MovingAverageMethod)
                        || (parameterType == ParameterType.MovingAverageType))
                    {
                        foreach (var item in MAType)
                        {
                            (control as ComboBox).Items.Add(new ComboBoxItem() { Content = item.Value, Tag = item.Key });
                            // DefaultValue must be a boxed IndicatorType here for the unboxing
                            // cast to succeed. When the key matches, the item just added (index
                            // Items.Count - 1) is selected.
                            if ((IndicatorType)defaultValue == item.Key)
                                (control as ComboBox).SelectedIndex = (control as ComboBox).Items.Count - 1;
                        }
                    }
                    else if (parameterType == ParameterType.CustomPrice)
                    {
                        foreach (var item in _customPrices)
                        {
                            (control as ComboBox).Items.Add(new ComboBoxItem() { Content = item.Value, Tag = item.Key });
                            if ((CustomPriceType)defaultValue == item.Key)
                                (control as ComboBox).SelectedIndex = (control as ComboBox).Items.Count - 1;
                        }
                    }
                    else
                    {
                        // Series kinds are filled from the static Series list, with distinct
                        // fallback choices across combos.
                        SetValidSource(control as ComboBox, defaultValue);
                    }

                    // Falls back to the first item when nothing matched, e.g. a default missing
                    // from the table or no unused series left. The SelectionChanged handler is
                    // attached only after this initial selection, so setting it does not raise
                    // OnDataChanged.
                    if ((control as ComboBox).SelectedIndex == -1)
                        (control as ComboBox).SelectedIndex = 0;

                    (control as ComboBox).SelectionChanged += new SelectionChangedEventHandler(OnSelectionChanged);
                }
                else
                {
                    // Other kinds use the grid's default editor for the value's type. The casts
                    // below assume it returns a TextBox, IntegerUpDown or DoubleUpDown matching
                    // each kind.
                    control = defaulEditor(new PropertyItem()
                        {
                            Value = defaultValue,
                            UID = uid
                        });

                    // Symbol parameters show the static Symbol read-only instead of the stored
                    // default. The branches below set ranges: Bands allows only 1 or 2, Cloud1 1
                    // to 100, Cloud2 1 to 50, Offset 0 and up, Percent shows one decimal and
                    // Multiplier five.
                    if (parameterType == ParameterType.Symbol)
                    {
                        (control as TextBox).IsReadOnly = true;
                        (control as TextBox).Text = Symbol;
                    }
                    else if (parameterType == ParameterType.Period)
                    {
                        (control as IntegerUpDown).Minimum = 1;
                    }
                    else if (parameterType == ParameterType.Percent)
                    {
                        (control as DoubleUpDown).FormatString = "0.0";
                        (control as DoubleUpDown).Minimum = 0;
                        (control as DoubleUpDown).Increment = 0.1;
                    }
                    else if (parameterType == ParameterType.Multiplier)
                    {
                        (control as DoubleUpDown).FormatString = "0.00000";
                        (control as DoubleUpDown).Minimum = 0;
                        (control as DoubleUpDown).Increment = 0.1;
                    }
                    else if (parameterType == ParameterType.Bands)
                    {
                        (control as IntegerUpDown).Minimum = 1;
                        (control as IntegerUpDown).Maximum = 2;
                        (control as IntegerUpDown).Increment = 1;
                    }
                    else if (parameterType == ParameterType.Length)
                    {
                        (control as IntegerUpDown).Minimum = 1;
                        (control as IntegerUpDown).Increment = 1;
                    }
                    else if (parameterType == ParameterType.Offset)
                    {
                        (control as IntegerUpDown).Minimum = 0;
                        (control as IntegerUpDown).Increment = 1;
                    }
                    else if (parameterType == ParameterType.Cloud1)
                    {
                        (control as IntegerUpDown).Minimum = 1;
                        (control as IntegerUpDown).Maximum = 100;
                        (control as IntegerUpDown).Increment = 1;
                    }
                    else if (parameterType == ParameterType.Cloud2)
                    {
                        (control as IntegerUpDown).Minimum = 1;
                        (control as IntegerUpDown).Maximum = 50;
                        (control as IntegerUpDown).Increment = 1;
                    }
                }
                // The Tag marks this as an input control for GetValue. Type is taken from the
                // default's runtime type, so DefaultValue must not be null.
                control.Tag = new TagData { Index = i, Type = defaultValue.GetType(), ParameterType = parameterType };

                control.Margin = new Thickness(5);

                // Captions get no TagData, which is how GetValue tells them apart from inputs.
                var caption = new TextBlock() { HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(5), Text = _collection[i].Name + ":" };
                Grid.SetColumn(caption, 0);
                // Caption and control both go on the row just added for this parameter, the last
                // one in RowDefinitions.
                Grid.SetRow(caption, _grid.RowDefinitions.Count - 1);
                _grid.Children.Add(caption);

                Grid.SetColumn(control, 1);
                Grid.SetRow(control, _grid.RowDefinitions.Count - 1);
                _grid.Children.Add(control);
            }

            // Raising OnDataChanged on Loaded gives listeners a first notification carrying the
            // initial values.
            _grid.Loaded += OnLoaded;

            // Clearing here ends the distinct-source bookkeeping for this pass, so the next
            // GetEditor call starts fresh.
            _sourcesInUsage.Clear();

            return _grid;
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            if (OnDataChanged != null)
            {
                OnDataChanged(sender, args);
            }
        }

        /// <summary>
        /// Links an input control back to its parameter: the list index to write, the value type
        /// for the default reader, and the parameter kind that chooses how to read it.
        /// </summary>
        private class TagData
        {
            public int Index { get; set; }
            public Type Type { get; set; }

            public ParameterType ParameterType {get; set;}
        }

        /// <summary>
        /// Walks the grid children, skips captions (no TagData) and overwrites DefaultValue of the
        /// parameter at each control's Index. It then returns the same list object GetEditor
        /// received.
        /// </summary>
        public object GetValue()
        {
            foreach (object child in _grid.Children)
            {
                var tagData = ((FrameworkElement)child).Tag as TagData;
                if (tagData != null)
                {
                    object value;
                    if (
                        (tagData.ParameterType == ParameterType.BaseSeries)
                        || (tagData.ParameterType == ParameterType.ChartSeries)
                        || (tagData.ParameterType == ParameterType.HighSeries)
                        || (tagData.ParameterType == ParameterType.LowSeries)
                        || (tagData.ParameterType == ParameterType.VolumeSeries)
                        )
                    {
                        // Series combos hold plain strings, so the stored value is the upper-cased
                        // series name; a series named "abc.close" is stored as "ABC.CLOSE".
                        value = (child as ComboBox).SelectedItem;
                    }
                    else if ((tagData.ParameterType == ParameterType.MovingAverageMethod)
                        || (tagData.ParameterType == ParameterType.MovingAverageType))
                    {
                        // Moving-average combos hold ComboBoxItems, so the enum value is read from
                        // the selected item's Tag.
                        value = (IndicatorType)((child as ComboBox).SelectedItem as ComboBoxItem).Tag;
                    }
                    else if (tagData.ParameterType == ParameterType.CustomPrice)
                    {
                        value = (CustomPriceType)((child as ComboBox).SelectedItem as ComboBoxItem).Tag;
                    }
                    else
                    {
                        // All other kinds are read by the grid's own reader, given the runtime
                        // type recorded when the control was built.
                        value = _valueFromEditor(tagData.Type, child as FrameworkElement);
                    }
                    _collection[tagData.Index].DefaultValue = value;
                }
            }
            return _collection;
        }

        private void OnSelectionChanged(object sender, RoutedEventArgs args)
        {
            if (OnDataChanged != null)
            {
                OnDataChanged(sender, args);
            }
        }

        /// <summary>
        /// Fills a series combo with every name in Series, upper-cased, and picks a selection in
        /// three steps. First comes the series whose name matches currentValue ignoring case.
        /// Otherwise it takes the first item ending in CLOSE if no earlier combo took it, and
        /// failing that the first item not yet used. If all items are used, nothing is selected
        /// here.
        /// </summary>
        private void SetValidSource(ComboBox editor, object currentValue)
        {
            foreach (var item in Series)
            {
                editor.Items.Add(item.FullName.ToUpper());
                if (currentValue.ToString().Equals(item.FullName, StringComparison.InvariantCultureIgnoreCase))
                {
                    editor.SelectedIndex = editor.Items.Count - 1;
                    _sourcesInUsage.Add(item.FullName);
                }
            }


            if (editor.SelectedIndex != -1)
                return;

            // Example: with items ABC.OPEN, ABC.HIGH, ABC.CLOSE and no match, the first such combo
            // gets ABC.CLOSE. A second unmatched combo then finds ABC.CLOSE in _sourcesInUsage and
            // falls through to ABC.OPEN.
            var source = (editor.Items.OfType<string>()).FirstOrDefault(p => p.EndsWith("CLOSE", StringComparison.InvariantCultureIgnoreCase));


            if (source != null && !_sourcesInUsage.Exists(p => p.Equals(source)))
            {
                editor.SelectedItem = source;
                _sourcesInUsage.Add(source);
                return;
            }
            foreach (var item in editor.Items)
            {
                if (_sourcesInUsage.Exists(p => p.Equals(item.ToString())))
                    continue;

                editor.SelectedItem = item;
                _sourcesInUsage.Add(item.ToString());
                break;
            }
        }

        /// <summary>
        /// Static and shared by every editor instance: the full set of series offered in series
        /// combos. It must be assigned before GetEditor builds one.
        /// </summary>
        public static List<Series> Series; //all avilable series

        /// <summary>
        /// Static text shown read-only for Symbol parameters, shared by every editor instance.
        /// </summary>
        public static string Symbol;
    }
}
