/*
 * Builds a property-grid editor for a list of indicator lines and writes the user's edits back
 * into that same list. GetEditor creates, for each line, an expander holding value, color,
 * thickness and pattern editors, plus a checkbox for Show. Each control gets a tag with the line
 * index and a type marker and is recorded in _editors. GetValue later walks _editors and uses
 * those tags to copy each control's state into the matching list entry, so it must run after
 * GetEditor. Changes to the pattern combo box and the Show checkbox are forwarded through
 * OnDataChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LORRIRIA.ColorPicker;
using LORRIRIA.Helpers;
using LORRIRIA.Indicators;
using LORRIRIA.PropertyGrid;
using ModulusFE;
using Xceed.Wpf.Toolkit;

namespace LORRIRIA.Custom_Controls
{
    class IndicatorLinePropertyEditor : ICustomEditor
    {
        /// <summary>
        /// Raised only by the pattern combo box and the Show checkbox; the value, color and
        /// thickness controls come from the default-editor delegate and are not hooked here.
        /// </summary>
        public event RoutedEventHandler OnDataChanged;

        /// <summary>
        /// Every control that GetValue reads back, five per line in creation order; each GetEditor
        /// call replaces the list.
        /// </summary>
        private List<FrameworkElement> _editors;
        /// <summary>
        /// The list passed to GetEditor; GetValue changes its elements in place and returns this
        /// same instance.
        /// </summary>
        private List<IndicatorLineProperty> _data;

        /// <summary>
        /// Stored in each editor's Tag: Index selects the entry in _data, and Type decides which
        /// property GetValue writes and how it casts the control.
        /// </summary>
        private class TagData
        {
            public int Index { get; set; }
            public Type Type { get; set; }
        }

        public FrameworkElement GetEditor(object value, GetDefaulEditor defaulEditor, GetValueFromEditor valueFromEditor, ParseObject parseObject, string uid)
        {
            // The cast throws if value is not a List<IndicatorLineProperty>, and a null value
            // fails at _data.Count below.
            _data = (List<IndicatorLineProperty>)value;

            var topGrid = new Grid();

            _editors = new List<FrameworkElement>();

            for (int idx = 0; idx < _data.Count; idx++)
            {
                // One auto-height row per line, shared by that line's expander and its Show
                // checkbox.
                topGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
     
                var exander = new Grid();
                exander.RowDefinitions.Add(new RowDefinition{Height = GridLength.Auto});
                exander.RowDefinitions.Add(new RowDefinition{Height = GridLength.Auto});
                exander.RowDefinitions.Add(new RowDefinition{Height = GridLength.Auto});
                exander.RowDefinitions.Add(new RowDefinition{Height = GridLength.Auto});
                exander.ColumnDefinitions.Add(new ColumnDefinition{Width = GridLength.Auto});
                exander.ColumnDefinitions.Add(new ColumnDefinition());

                // A null or empty name falls back to "Line", so the header then reads "Line Line".
                string lineName = string.IsNullOrEmpty(_data[idx].Name) ? "Line" : _data[idx].Name;

                var subgroup = new Expander
                {
                    Header = lineName + " Line",
                    Content = exander,
                    IsExpanded = true,
                    BorderBrush = SolidColorBrushCache.GetBrush((Color)ColorConverter.ConvertFromString("#FFBFC8D6")),
                    Padding = new Thickness(3),
                    Margin = new Thickness(0, 10, 0, 10)
                };

                var lblValue = new TextBlock { Text = "Value:", TextAlignment = TextAlignment.Right };
                var lblColor = new TextBlock { Text = "Color:", TextAlignment = TextAlignment.Right };
                var lblThickness = new TextBlock { Text = "Thickness:", TextAlignment = TextAlignment.Right };
                var lblType = new TextBlock { Text = "Type:", TextAlignment = TextAlignment.Right };


                Grid.SetColumn(lblValue, 0);
                Grid.SetRow(lblValue, 0);
                Grid.SetColumn(lblColor, 0);
                Grid.SetRow(lblColor, 1);
                Grid.SetColumn(lblThickness, 0);
                Grid.SetRow(lblThickness, 2);
                Grid.SetColumn(lblType, 0);
                Grid.SetRow(lblType, 3);


                // The delegate picks the control type from the wrapped value; every editor shares
                // the caller's uid.
                var lineValue = defaulEditor(new PropertyItem() { Value = _data[idx].Value, UID = uid });
                lineValue.Tag = new TagData{Index = idx, Type = typeof(double)};
                var lineColor = defaulEditor(new PropertyItem() { Value = _data[idx].Color, UID = uid });
                lineColor.Tag = new TagData { Index = idx, Type = typeof(Color) };
                var thickness = defaulEditor(new PropertyItem() { Value = _data[idx].Thickness, UID = uid });
                // The casts below assume the delegate returns an IntegerUpDown for an int value,
                // and they limit thickness to 1 through 10.
                thickness.Tag = new TagData { Index = idx, Type = typeof(int) };
                (thickness as IntegerUpDown).Minimum = 1;
                (thickness as IntegerUpDown).Maximum = 10;

                // The pattern editor is built here rather than through the delegate, since it
                // shows images for each pattern.
                var lineType = GetLineTypeEditor(_data[idx].Style);
                lineType.Uid = uid;
                lineType.Tag = new TagData{Index = idx, Type = typeof(LinePattern)};

                lineValue.Margin = lineColor.Margin = thickness.Margin = lineType.Margin = new Thickness(5);
                lblValue.Margin = lblColor.Margin = lblThickness.Margin = lblType.Margin = new Thickness(5);

                Grid.SetColumn(lineValue, 1);
                Grid.SetRow(lineValue, 0);
                Grid.SetColumn(lineColor, 1);
                Grid.SetRow(lineColor, 1);
                Grid.SetColumn(thickness, 1);
                Grid.SetRow(thickness, 2);
                Grid.SetColumn(lineType, 1);
                Grid.SetRow(lineType, 3);

                exander.Children.Add(lblValue);
                exander.Children.Add(lblColor);
                exander.Children.Add(lblThickness);
                exander.Children.Add(lblType);
                exander.Children.Add(lineValue);
                exander.Children.Add(lineColor);
                exander.Children.Add(thickness);
                exander.Children.Add(lineType);

                _editors.Add(lineValue);
                _editors.Add(lineColor);
                _editors.Add(thickness);
                _editors.Add(lineType);
                
                // RowDefinitions.Count - 1 is the row just added for this line, e.g. row 0 for the
                // first line.
                Grid.SetRow(subgroup, topGrid.RowDefinitions.Count-1);
                topGrid.Children.Add(subgroup);
                
                // The checkbox goes into the same row as the expander, aligned top-right with its
                // own margin, so it is drawn over the expander area.
                var show = GetShowPropertyEditor(_data[idx].Show);
                show.Uid = uid;
                show.Tag = new TagData { Index = idx, Type = typeof(bool) };

                Grid.SetRow(show, topGrid.RowDefinitions.Count - 1);
                
                topGrid.Children.Add(show);

                _editors.Add(show);
            }

            return topGrid;
        }

        public object GetValue()
        {
            // Order is irrelevant because each editor writes a different property of its own
            // entry.
            foreach (var editor in _editors)
            {
                var data = (TagData)editor.Tag;

                if (data.Type == typeof(Color))
                {
                    // Assumes the delegate produced a PopUpColorPicker for Color values; any other
                    // control throws an InvalidCastException here.
                    _data[data.Index].Color = ((PopUpColorPicker)editor).Color;
                }
                else if (data.Type == typeof(int))
                {
                    IntegerUpDown numeric;
                    // A cleared IntegerUpDown has a null Value, which falls back to a thickness of
                    // 1.
                    if ((numeric = editor as IntegerUpDown) != null && numeric.Value != null)
                    {
                        _data[data.Index].Thickness = numeric.Value.Value;
                    }
                    else
                    {
                        _data[data.Index].Thickness = 1;
                    }
                }
                else if (data.Type == typeof (LinePattern))
                {
                    // The items are ComboBoxItems, which derive from ListBoxItem, and their Tag
                    // holds the LinePattern set in GetLineTypeEditor.
                    _data[data.Index].Style = (LinePattern)((ListBoxItem) ((ComboBox) editor).SelectedItem).Tag;
                }
                else if (data.Type == typeof(bool))
                {
                    // The checkbox is not three-state, so user clicks leave IsChecked true or
                    // false.
                    _data[data.Index].Show = ((CheckBox)editor).IsChecked.Value;
                }
                else if (data.Type == typeof(double))
                {
                    DoubleUpDown numeric;
                    if ((numeric = editor as DoubleUpDown) != null && numeric.Value != null)
                    {
                        _data[data.Index].Value = numeric.Value.Value;
                    }
                    else
                    {
                        // A cleared DoubleUpDown falls back to a value of 1.
                        _data[data.Index].Value = 1;
                    }
                }
            }

            return _data;
        }


        /// <summary>
        /// Offers four patterns, each shown as an image from the resources assembly and tagged with
        /// its LinePattern; the item equal to selected starts out selected.
        /// </summary>
        FrameworkElement GetLineTypeEditor(LinePattern selected)
        {
            var cbx = new ComboBox
                {
                    Items =
                        {
                            new ComboBoxItem
                                {
                                    Content = new Image { Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_Solid.png")) },
                                    Tag = LinePattern.Solid,
                                    IsSelected = selected == LinePattern.Solid
                                },
                            new ComboBoxItem
                                {
                                    Content = new Image { Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_Dash.png")) },
                                    Tag = LinePattern.Dashed,
                                    IsSelected = selected == LinePattern.Dashed
                                },
                            new ComboBoxItem
                                {
                                    Content = new Image { Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_Dot.png")) },
                                    Tag = LinePattern.Dotted,
                                    IsSelected = selected == LinePattern.Dotted
                                },
                            new ComboBoxItem
                                {
                                    Content = new Image { Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_DashDot.png")) },
                                    Tag = LinePattern.DashDot,
                                    IsSelected = selected == LinePattern.DashDot
                                }
                        }
                };
            // A selection change is forwarded to OnDataChanged so listeners can react before
            // GetValue is called.
            cbx.SelectionChanged += CbxOnSelectionChanged;

            return cbx;
        }

        /// <summary>
        /// Checked and Unchecked are both forwarded, so either toggle raises OnDataChanged.
        /// </summary>
        private FrameworkElement GetShowPropertyEditor(bool showValue)
        {
            var checkbox = new CheckBox
            {
                Padding = new Thickness(3),
                Margin = new Thickness(0, 18, 0, 10),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                Visibility = Visibility.Visible,
                IsChecked = showValue
            };


            checkbox.Checked += CbxOnSelectionChanged;
            checkbox.Unchecked += CbxOnSelectionChanged;

            return checkbox;
        }

        /// <summary>
        /// Shared by the combo box and the checkbox; it passes the original sender on, so a
        /// listener can read that control's TagData. The null check skips raising when nothing is
        /// subscribed.
        /// </summary>
        void CbxOnSelectionChanged(object sender, RoutedEventArgs args)
        {
            if (OnDataChanged != null)
            {
                OnDataChanged(sender, args);
            }
        }
    }
}
