/*
 * Builds a WPF editing panel for a list of chart series settings and writes the edited values back
 * into that same list. GetEditor creates one container row per series, holding an expander with a
 * two-column grid of labels and editors and a "show" checkbox. Every editor gets a TagData holding
 * the series index and a type key, and is collected in _editors. GetValue walks _editors and uses
 * that key, plus the null state or length of RelatedElements, to choose which SeriesProperty field
 * to set. Each combo, slider and checkbox built here shares one handler that raises OnDataChanged
 * and shows or hides the fill opacity row. GetValue depends on the _data and _editors that the
 * latest GetEditor call stored.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ModulusFE;
using LORRIRIA.Helpers;
using LORRIRIA.Indicators;
using LORRIRIA.PropertyGrid;
using System.ComponentModel;
using LORRIRIA.ColorPicker;
using Xceed.Wpf.Toolkit;

namespace LORRIRIA.Custom_Controls
{
    /// <summary>
    /// The editor keeps state between calls. Each GetEditor call replaces _data and _editors, so
    /// GetValue only reads the controls from the most recent panel.
    /// </summary>
    class SeriesPropertyEditor : ICustomEditor
    {
        /// <summary>
        /// Holds twelve controls per series. These are the eleven property editors, in a fixed
        /// order, followed by the show checkbox. GetValue ignores this order and uses each
        /// control's TagData.
        /// </summary>
        private List<FrameworkElement> _editors;
        /// <summary>
        /// This is the same list object that was passed to GetEditor, because a cast does not copy
        /// it. GetValue changes it in place and returns it.
        /// </summary>
        private List<SeriesProperty> _data;
        /// <summary>
        /// Raised for every change in a control that has the shared handler. It does not update
        /// _data; values reach _data only when GetValue runs.
        /// </summary>
        public event RoutedEventHandler OnDataChanged;

        /// <summary>
        /// Stored in each editor's Tag. Index is the series position in _data. Type is a key that
        /// selects a branch in GetValue and is not always the property's own type; for example,
        /// Int16 marks the custom draw type index, which is stored as an int.
        /// </summary>
        private class TagData
        {
            public int Index { get; set; }
            public Type Type { get; set; }
            /// <summary>
            /// Only the standard draw type combo puts real elements here: the fill opacity label
            /// and slider. Everywhere else only null or the length matters. For byte sliders, null
            /// means shade, 0 means fill area, 1 means SD active and 2 means SD expired. For
            /// colors, null means main, 0 means demand and 1 means supply.
            /// </summary>
            public FrameworkElement[] RelatedElements { get; set; }
        }

        /// <summary>
        /// Builds the whole panel in a single pass over _data. uid is copied to the Uid of every
        /// editor, and is passed to defaulEditor for the color and thickness editors.
        /// </summary>
        public FrameworkElement GetEditor(object value
            , GetDefaulEditor defaulEditor
            , GetValueFromEditor valueFromEditor
            , ParseObject parseObject
            , String uid)
        {
            // value must be a List<SeriesProperty>; any other type throws here. An empty list
            // gives an empty grid.
            _data = (List<SeriesProperty>)value;

            // Gets one Auto row per series. Row i holds both the expander and the show checkbox of
            // series i, one on top of the other.
            Grid container = new Grid();
            _editors = new List<FrameworkElement>();
            for (int i = 0; i < _data.Count; i++)
            {
                // create main grid row
                container.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                #region FILL PROPERTY SECTION
                // Eleven Auto rows, one per property. A row whose controls are not added or are
                // collapsed takes no height, so hidden sections leave no gaps.
                Grid propertyGrid = new Grid();
                propertyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // draw type
                propertyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // fill opacity
                propertyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // display type
                propertyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // color
                propertyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // thickness
                propertyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // line style
                propertyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // opacity
                propertyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // demand color
                propertyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // supply color
                propertyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // SD active zone opacity
                propertyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // SD expired zone opacity

                // Column 0 sizes to the widest label, and the star column 1 gives the editors the
                // rest of the width.
                propertyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                propertyGrid.ColumnDefinitions.Add(new ColumnDefinition());
                // add expander to main grid
                string txt = String.IsNullOrEmpty(_data[i].Name) ? "Main" : _data[i].Name;
                // For example, a series named "Signal" gets the header "Signal Series", and a null
                // or empty name gives "Main Series".
                Expander expander = new Expander
                {
                    Header = txt + " Series",
                    Content = propertyGrid,
                    IsExpanded = true,
                    BorderBrush = SolidColorBrushCache.GetBrush((Color)ColorConverter.ConvertFromString("#FFBFC8D6")),
                    Padding = new Thickness(3),
                    Margin = new Thickness(0, 10, 0, 10)
                };

                // add label
                TextBlock lblDrawType = new TextBlock
                {
                    Text = "Draw Type:",
                    TextAlignment = TextAlignment.Right
                };
                TextBlock lblDisplayType = new TextBlock
                {
                    Text = "Display Type:",
                    TextAlignment = TextAlignment.Right
                };
                TextBlock lblColor = new TextBlock
                {
                    Text = "Color:",
                    TextAlignment = TextAlignment.Right
                };
                TextBlock lblThickness = new TextBlock
                {
                    Text = "Thickness:",
                    TextAlignment = TextAlignment.Right
                };
                TextBlock lblLineType = new TextBlock
                {
                    Text = "Type:",
                    TextAlignment = TextAlignment.Right
                };
                TextBlock lblOpacity = new TextBlock
                {
                    Text = "Opacity:",
                    TextAlignment = TextAlignment.Right
                };
                TextBlock lblFillOpacity = new TextBlock
                {
                    Text = "Fill Opacity:",
                    TextAlignment = TextAlignment.Right
                };
                TextBlock lblDemanSupplycolor = new TextBlock
                {
                    Text = "Demand:",
                    TextAlignment = TextAlignment.Right
                };
                TextBlock lblSupplyColor = new TextBlock
                {
                    Text = "Supply:",
                    TextAlignment = TextAlignment.Right
                };
                TextBlock lblActiveZone = new TextBlock
                {
                    Text = "Active Zone:",
                    TextAlignment = TextAlignment.Right
                };
                TextBlock lblExpiredZone = new TextBlock
                {
                    Text = "Expired Zone:",
                    TextAlignment = TextAlignment.Right
                };

                // set to row definition
                Grid.SetColumn(lblDrawType, 0);
                Grid.SetRow(lblDrawType, 0);
                // The fill opacity label is in row 1, just under the draw type, and is added to
                // the grid only together with the draw type section.
                Grid.SetColumn(lblFillOpacity, 0);
                Grid.SetRow(lblFillOpacity, 1);
                Grid.SetColumn(lblDisplayType, 0);
                Grid.SetRow(lblDisplayType, 2);
                Grid.SetColumn(lblColor, 0);
                Grid.SetRow(lblColor, 3);
                Grid.SetColumn(lblThickness, 0);
                Grid.SetRow(lblThickness, 4);
                Grid.SetColumn(lblLineType, 0);
                Grid.SetRow(lblLineType, 5);
                Grid.SetColumn(lblOpacity, 0);
                Grid.SetRow(lblOpacity, 6);
                Grid.SetColumn(lblDemanSupplycolor, 0);
                Grid.SetRow(lblDemanSupplycolor, 7);
                Grid.SetColumn(lblSupplyColor, 0);
                Grid.SetRow(lblSupplyColor, 8);
                Grid.SetColumn(lblActiveZone, 0);
                Grid.SetRow(lblActiveZone, 9);
                Grid.SetColumn(lblExpiredZone, 0);
                Grid.SetRow(lblExpiredZone, 10);

                // draw type
                FrameworkElement[] relatedControl = null;
                FrameworkElement drawTypeEditor;
                // A null or empty CustomDrawType gives the standard enum combo. Otherwise the
                // custom strings are listed, and the chosen position is saved as
                // CustomDrawTypeIndex.
                if (_data[i].CustomDrawType == null || _data[i].CustomDrawType.Count == 0)
                {
                    // This array is shared with the tag's RelatedElements and filled in further
                    // down, once the fill opacity label and editor exist. Its length of 2 is what
                    // CbxOnSelectionChanged checks for.
                    relatedControl = new FrameworkElement[2];
                    // ShowFillAreaOpacity controls whether FillArea is offered at all. Without it,
                    // a DrawType of FillArea matches no item.
                    drawTypeEditor = GetDrawTypeEditor(_data[i].DrawType, _data[i].ShowFillAreaOpacity);
                    drawTypeEditor.Uid = uid;
                    drawTypeEditor.Tag = new TagData
                    {
                        Index = i,
                        Type = typeof(IndicatorDrawType),
                        RelatedElements = relatedControl
                    };
                }
                else
                {
                    // No RelatedElements are set here, so a change of the custom selection never
                    // toggles the fill opacity row. That row stays as the DrawType check below
                    // leaves it.
                    drawTypeEditor = GetCustomDrawTypeEditor(_data[i].CustomDrawType, _data[i].CustomDrawTypeIndex);
                    drawTypeEditor.Uid = uid;
                    drawTypeEditor.Tag = new TagData
                    {
                        Index = i,
                        Type = typeof(Int16)
                    };
                }

                FrameworkElement displayTypeEditor = GetDisplayTypeEditor(_data[i].DisplayType);
                displayTypeEditor.Uid = uid;
                displayTypeEditor.Tag = new TagData
                {
                    Index = i,
                    Type = typeof(IndicatorDisplayType)
                };

                // color
                FrameworkElement colorEditor = defaulEditor(new PropertyItem
                {
                    Value = _data[i].Color,
                    UID = uid
                });
                // RelatedElements stays null, which GetValue reads as the main Color. GetValue
                // casts this control to PopUpColorPicker, so defaulEditor has to return one for a
                // Color value.
                colorEditor.Tag = new TagData
                {
                    Index = i,
                    Type = typeof(Color)
                };

                // thickness
                FrameworkElement thicknessEditor = defaulEditor(new PropertyItem
                {
                    Value = (object)_data[i].Thickness,
                    UID = uid
                });
                // The casts below require defaulEditor to return an IntegerUpDown for an int
                // value. Minimum 1 and Maximum 10 limit the thickness the user can pick.
                thicknessEditor.Tag = new TagData
                {
                    Index = i,
                    Type = typeof(int)
                };
                ((IntegerUpDown)thicknessEditor).Minimum = 1;
                ((IntegerUpDown)thicknessEditor).Maximum = 10;

                // line type
                FrameworkElement lineTypeEditor = GetLineTypeEditor(_data[i].Style);
                lineTypeEditor.Uid = uid;
                // The LinePattern key sends this combo to the Style branch of GetValue. An empty
                // selection is skipped there, so Style stays unchanged.
                lineTypeEditor.Tag = new TagData
                {
                    Index = i,
                    Type = typeof(LinePattern)
                };

                // opacity
                FrameworkElement opacityEditor = GetOpacityEditor(_data[i].ShadeOpacity);
                opacityEditor.Uid = uid;
                // RelatedElements stays null, which the byte branches of GetValue read as
                // ShadeOpacity.
                opacityEditor.Tag = new TagData
                {
                    Index = i,
                    Type = typeof(byte)
                };

                // fill area opacity
                FrameworkElement fillOpacityEditor = GetOpacityEditor(_data[i].FillAreaOpacity);
                fillOpacityEditor.Uid = uid;
                // An empty array marks this byte slider as FillAreaOpacity. It is also the slider
                // that the standard draw type combo shows and hides.
                fillOpacityEditor.Tag = new TagData
                {
                    Index = i,
                    Type = typeof(byte),
                    RelatedElements = new FrameworkElement[0]
                };

                // demand color
                FrameworkElement demandColorEditor = defaulEditor(new PropertyItem
                {
                    Value = _data[i].DemandColor,
                    UID = uid
                });
                // The empty array marks this color editor as DemandColor. The same length on a
                // byte slider means something else, because Type is checked first.
                demandColorEditor.Tag = new TagData
                {
                    Index = i,
                    Type = typeof(Color),
                    RelatedElements = new FrameworkElement[0]
                };

                // supply color
                FrameworkElement supplyColorEditor = defaulEditor(new PropertyItem
                {
                    Value = _data[i].SupplyColor,
                    UID = uid
                });
                // Length 1 marks SupplyColor. The array slots themselves are never filled or read.
                supplyColorEditor.Tag = new TagData
                {
                    Index = i,
                    Type = typeof(Color),
                    RelatedElements = new FrameworkElement[1]
                };

                FrameworkElement SDActiveZoneEidot = GetOpacityEditor(_data[i].SDActiveZoneOpacity);
                SDActiveZoneEidot.Uid = uid;
                // Length 1 under the byte key selects SDActiveZoneOpacity in GetValue.
                SDActiveZoneEidot.Tag = new TagData
                {
                    Index = i,
                    Type = typeof(byte),
                    RelatedElements = new FrameworkElement[1]
                };

                FrameworkElement SDExpiredZoneEidot = GetOpacityEditor(_data[i].SDExpiredZoneOpacity);
                SDExpiredZoneEidot.Uid = uid;
                // Length 2 under the byte key selects SDExpiredZoneOpacity. It does not conflict
                // with the draw type array, whose key is IndicatorDrawType.
                SDExpiredZoneEidot.Tag = new TagData
                {
                    Index = i,
                    Type = typeof(byte),
                    RelatedElements = new FrameworkElement[2]
                };

                // set margins
                lblDemanSupplycolor.Margin = lblSupplyColor.Margin = lblActiveZone.Margin = lblExpiredZone.Margin = 
                demandColorEditor.Margin = supplyColorEditor.Margin = SDActiveZoneEidot.Margin = SDExpiredZoneEidot.Margin = new Thickness(5);

                // Only these labels and editors get a 5-unit margin. The opacity and fill opacity
                // rows keep the default margin.
                lblDrawType.Margin = drawTypeEditor.Margin = new Thickness(5);

                lblDisplayType.Margin = displayTypeEditor.Margin = new Thickness(5);
                lblColor.Margin = colorEditor.Margin = new Thickness(5);
                lblThickness.Margin = thicknessEditor.Margin = new Thickness(5);
                lblLineType.Margin = lineTypeEditor.Margin = new Thickness(5);

                // set editors to row definition
                Grid.SetColumn(drawTypeEditor, 1);
                Grid.SetRow(drawTypeEditor, 0);
                Grid.SetColumn(fillOpacityEditor, 1);
                Grid.SetRow(fillOpacityEditor, 1);
                Grid.SetColumn(displayTypeEditor, 1);
                Grid.SetRow(displayTypeEditor, 2);
                Grid.SetColumn(colorEditor, 1);
                Grid.SetRow(colorEditor, 3);
                Grid.SetColumn(thicknessEditor, 1);
                Grid.SetRow(thicknessEditor, 4);
                Grid.SetColumn(lineTypeEditor, 1);
                Grid.SetRow(lineTypeEditor, 5);
                Grid.SetColumn(opacityEditor, 1);
                Grid.SetRow(opacityEditor, 6);
                Grid.SetColumn(demandColorEditor, 1);
                Grid.SetRow(demandColorEditor, 7);
                Grid.SetColumn(supplyColorEditor, 1);
                Grid.SetRow(supplyColorEditor, 8);
                Grid.SetColumn(SDActiveZoneEidot, 1);
                Grid.SetRow(SDActiveZoneEidot, 9);
                Grid.SetColumn(SDExpiredZoneEidot, 1);
                Grid.SetRow(SDExpiredZoneEidot, 10);

                // add elements
                if (_data[i].ShowDrawType)
                {
                    // Labels are added in this pass and editors in a later one. Each child already
                    // has its row and column set, so the order of Children does not change the
                    // layout.
                    propertyGrid.Children.Add(lblDrawType);
                    propertyGrid.Children.Add(lblFillOpacity);
                }

                if (_data[i].ShowDisplayType)
                {
                    propertyGrid.Children.Add(lblDisplayType);
                }

                if (_data[i].ShowColor)
                {
                    propertyGrid.Children.Add(lblColor);
                }

                if (_data[i].ShowLineProperty)
                {
                    propertyGrid.Children.Add(lblThickness);
                    propertyGrid.Children.Add(lblLineType);
                }

                if (_data[i].ShowShadeOpacity)
                {
                    propertyGrid.Children.Add(lblOpacity);
                }

                // A collapsed row takes no space because its row height is Auto. Changing the draw
                // type to FillArea makes it visible again through CbxOnSelectionChanged.
                if (_data[i].DrawType != IndicatorDrawType.FillArea)
                {
                    lblFillOpacity.Visibility = fillOpacityEditor.Visibility = Visibility.Collapsed;
                }

                if (_data[i].ShowSDColor)
                {
                    propertyGrid.Children.Add(lblDemanSupplycolor);
                    propertyGrid.Children.Add(lblSupplyColor);
                    propertyGrid.Children.Add(lblActiveZone);
                    propertyGrid.Children.Add(lblExpiredZone);
                }

                if (_data[i].ShowDrawType)
                {
                    // The fill opacity slider is added only with the draw type section, so it can
                    // never appear unless the draw type combo is also shown.
                    propertyGrid.Children.Add(drawTypeEditor);
                    propertyGrid.Children.Add(fillOpacityEditor);

                    // The array slots are filled only when the draw type section is shown. If
                    // ShowDrawType is false, the slots stay null, but the combo is then not in the
                    // tree and cannot raise SelectionChanged.
                    if (relatedControl != null && relatedControl.Length == 2)
                    {
                        relatedControl[0] = lblFillOpacity;
                        relatedControl[1] = fillOpacityEditor;
                    }
                }

                if (_data[i].ShowDisplayType)
                {
                    propertyGrid.Children.Add(displayTypeEditor);
                }
                if (_data[i].ShowColor)
                {
                    propertyGrid.Children.Add(colorEditor);
                }
                if (_data[i].ShowLineProperty)
                {
                    propertyGrid.Children.Add(thicknessEditor);
                    propertyGrid.Children.Add(lineTypeEditor);
                }
                if (_data[i].ShowShadeOpacity)
                {
                    propertyGrid.Children.Add(opacityEditor);
                }
                if (_data[i].ShowSDColor)
                {
                    propertyGrid.Children.Add(demandColorEditor);
                    propertyGrid.Children.Add(supplyColorEditor);
                    propertyGrid.Children.Add(SDActiveZoneEidot);
                    propertyGrid.Children.Add(SDExpiredZoneEidot);
                }

                // Every editor is collected, including those never added to the grid, so GetValue
                // writes all properties back; hidden editors just return their initial values.
                _editors.Add(drawTypeEditor);
                _editors.Add(fillOpacityEditor);
                _editors.Add(displayTypeEditor);
                _editors.Add(colorEditor);
                _editors.Add(thicknessEditor);
                _editors.Add(lineTypeEditor);
                _editors.Add(opacityEditor);
                _editors.Add(demandColorEditor);
                _editors.Add(supplyColorEditor);
                _editors.Add(SDActiveZoneEidot);
                _editors.Add(SDExpiredZoneEidot);

                // The expander and the show checkbox share the same container row. The checkbox is
                // right and top aligned so that it sits over the expander header.
                Grid.SetRow(expander, container.RowDefinitions.Count - 1);
                // The expander is added before the checkbox. With equal ZIndex, later children are
                // drawn on top, so the checkbox stays visible over the expander.
                container.Children.Add(expander);
                #endregion FILL PROPERTY SECTION

                #region SHOW SECTION
                // AllowDisableProperty decides only whether the checkbox is visible, and Show
                // gives its starting checked state.
                FrameworkElement showEditor = GetShowPropertyEditor(_data[i].AllowDisableProperty, _data[i].Show);
                showEditor.Uid = uid;
                showEditor.Tag = new TagData
                {
                    Index = i,
                    Type = typeof(bool)
                };

                // Uses the row added at the top of this iteration, so series i is placed in row i.
                Grid.SetRow(showEditor, container.RowDefinitions.Count - 1);
                container.Children.Add(showEditor);
                _editors.Add(showEditor);
                #endregion SHOW SECTION
            }

            // Controls created by an earlier call are no longer in _editors, so edits made in them
            // are ignored by GetValue.
            return container;
        }

        /// <summary>
        /// Writes every collected control back, including ones that were never shown, which simply
        /// return their starting values. Branches are tried in order: Type first, then the null
        /// state or length of RelatedElements. For example, a Slider tagged byte with a two-element
        /// array sets SDExpiredZoneOpacity. A tag that matches no branch, such as a draw type combo
        /// with nothing selected, leaves its field unchanged.
        /// </summary>
        public Object GetValue()
        {
            foreach (FrameworkElement editor in _editors)
            {
                // GetEditor gives every collected control a TagData, and this cast depends on
                // that.
                TagData tag = (TagData)editor.Tag;
                if (tag.Type == typeof(Color))
                {
                    // Color editors are told apart only by RelatedElements: an empty array means
                    // demand, length 1 means supply, and null means the main line color. A new
                    // color editor must use a length that is not already taken, or its value will
                    // be written to the wrong property.
                    if (tag.RelatedElements != null && tag.RelatedElements.Length == 0)
                    {
                        _data[tag.Index].DemandColor = ((PopUpColorPicker)editor).Color;
                    }
                    else if (tag.RelatedElements != null && tag.RelatedElements.Length == 1)
                    {
                        _data[tag.Index].SupplyColor = ((PopUpColorPicker)editor).Color;
                    }
                    else
                    {
                        _data[tag.Index].Color = ((PopUpColorPicker)editor).Color;
                    }
                }
                else if (tag.Type == typeof(IndicatorDrawType) && ((ComboBox)editor).SelectedItem != null)
                {
                    // If DrawType matches none of the items, for example FillArea when
                    // ShowFillAreaOpacity is false, no item is selected and DrawType is left as is.
                    _data[tag.Index].DrawType = (IndicatorDrawType)((ComboBox)editor).SelectedItem.GetType().GetProperty("Tag").GetValue((ComboBoxItem)((ComboBox)editor).SelectedItem, null);
                }
                else if (tag.Type == typeof(IndicatorDisplayType))
                {
                    // The reflection call reads the Tag that GetDisplayTypeEditor set to the enum
                    // value, so unboxing it returns that value.
                    _data[tag.Index].DisplayType = (IndicatorDisplayType)((ComboBox)editor).SelectedItem.GetType().GetProperty("Tag").GetValue((ComboBoxItem)((ComboBox)editor).SelectedItem, null);
                }
                else if (tag.Type == typeof(int))
                {
                    IntegerUpDown integerUpDow = editor  as IntegerUpDown;
                    // The as-cast and the HasValue check send both a non-IntegerUpDown control and
                    // an empty field to the fallback below.
                    if (integerUpDow != null && integerUpDow.Value.HasValue)
                    {
                        _data[tag.Index].Thickness = integerUpDow.Value.Value;
                    }
                    else
                    {
                        // An empty up-down is treated as thickness 1, the minimum the editor
                        // allows.
                        _data[tag.Index].Thickness = 1;
                    }
                }
                else if (tag.Type == typeof(LinePattern) && ((ComboBox)editor).SelectedItem != null)
                {
                    // Unboxes the LinePattern stored in the item's Tag by GetLineTypeEditor.
                    _data[tag.Index].Style = (LinePattern)((ComboBox)editor).SelectedItem.GetType().GetProperty("Tag").GetValue((ComboBoxItem)((ComboBox)editor).SelectedItem, null);
                }
                else if (tag.Type == typeof(bool))
                {
                    // IsChecked can only be null on a three-state box, and this one is never set
                    // to three-state.
                    _data[tag.Index].Show = ((CheckBox)editor).IsChecked.Value;
                }
                else if (tag.Type == typeof(byte) && tag.RelatedElements != null && editor is Slider && tag.RelatedElements.Length == 0)
                {
                    // Slider.Value is a double limited to 0..255 by GetOpacityEditor, so the byte
                    // cast drops the fraction, for example 127.8 becomes 127.
                    _data[tag.Index].FillAreaOpacity = (byte)((Slider)editor).Value;
                }
                else if (tag.Type == typeof(byte) && editor is Slider && tag.RelatedElements == null)
                {
                    // Only the shade opacity slider has null RelatedElements under the byte key.
                    _data[tag.Index].ShadeOpacity = (byte)((Slider)editor).Value;
                }
                else if (tag.Type == typeof(byte) && editor is Slider && tag.RelatedElements != null && tag.RelatedElements.Length == 1)
                {
                    // Uses the same truncating byte cast as the fill opacity branch, so 200.6
                    // becomes 200.
                    _data[tag.Index].SDActiveZoneOpacity = (byte)((Slider)editor).Value;
                }
                else if (tag.Type == typeof(byte) && editor is Slider && tag.RelatedElements != null && tag.RelatedElements.Length == 2)
                {
                    _data[tag.Index].SDExpiredZoneOpacity = (byte)((Slider)editor).Value;
                }
                else if (tag.Type == typeof(Int16))
                {
                    // Tag was stored as Int16 in GetCustomDrawTypeEditor, so it has to be unboxed
                    // to Int16 before it is widened to int. Casting the boxed value straight to
                    // int would throw.
                    _data[tag.Index].CustomDrawTypeIndex = (int)(Int16)((ComboBox)editor).SelectedItem.GetType().GetProperty("Tag").GetValue((ComboBoxItem)((ComboBox)editor).SelectedItem, null);
                }
            }
            // This is the caller's own list, now updated. No new list is created.
            return _data;
        }

        /// <summary>
        /// Builds four image items. The item equal to selected gets IsSelected, and each Tag holds
        /// its LinePattern. If selected matches none of the four, nothing is selected and GetValue
        /// keeps Style.
        /// </summary>
        private FrameworkElement GetLineTypeEditor(LinePattern selected)
        {
            ComboBox combo = new ComboBox
            {
                Items = {new ComboBoxItem {
                    // The images load from a pack URI in a resources assembly. Each call creates
                    // new BitmapImage objects.
                    Content = new Image{ Source = new BitmapImage(new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_Solid.png")) },
                    Tag = LinePattern.Solid,
                    IsSelected = selected == LinePattern.Solid
                }
                , new ComboBoxItem {Content = new Image{ Source = new BitmapImage(new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_Dash.png")) }, 
                                    Tag = LinePattern.Dash, 
                                    IsSelected = selected == LinePattern.Dash }
                , new ComboBoxItem {Content = new Image{ Source = new BitmapImage(new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_Dot.png")) }, 
                                    Tag = LinePattern.Dot, 
                                    IsSelected = selected == LinePattern.Dot }
                , new ComboBoxItem {Content = new Image{ Source = new BitmapImage(new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_DashDot.png")) }, 
                                    Tag = LinePattern.DashDot, 
                                    IsSelected = selected == LinePattern.DashDot }
                }
            };
            // The handler is attached after the items are selected, so the initial selection does
            // not raise OnDataChanged.
            combo.SelectionChanged += CbxOnSelectionChanged;

            return combo;
        }

        /// <summary>
        /// Items are listed as Lines, Histogram, FillArea when requested, and Steps. Content is the
        /// description text, which CbxOnSelectionChanged later compares against.
        /// </summary>
        private FrameworkElement GetDrawTypeEditor(IndicatorDrawType selected, Boolean addFillArea = false)
        {
            ComboBox combo = new ComboBox();
            combo.Items.Add(new ComboBoxItem { Content = GetDescription(IndicatorDrawType.Lines), Tag = IndicatorDrawType.Lines, IsSelected = selected == IndicatorDrawType.Lines });
            combo.Items.Add(new ComboBoxItem { Content = GetDescription(IndicatorDrawType.Histogram), Tag = IndicatorDrawType.Histogram, IsSelected = selected == IndicatorDrawType.Histogram });
            if (addFillArea)
            {
                combo.Items.Add(new ComboBoxItem { Content = GetDescription(IndicatorDrawType.FillArea), Tag = IndicatorDrawType.FillArea, IsSelected = selected == IndicatorDrawType.FillArea });
            }
            combo.Items.Add(new ComboBoxItem { Content = GetDescription(IndicatorDrawType.Steps), Tag = IndicatorDrawType.Steps, IsSelected = selected == IndicatorDrawType.Steps });
            combo.SelectionChanged += CbxOnSelectionChanged;

            return combo;
        }

        /// <summary>
        /// Lists the custom strings by position. The stored index refers to that position in
        /// customList.
        /// </summary>
        private FrameworkElement GetCustomDrawTypeEditor(List<String> customList, Int32 selectedIndex)
        {
            ComboBox combo = new ComboBox();

            // Int16 is used so that each Tag unboxes as Int16 in GetValue. It limits the list to
            // 32767 entries.
            for (Int16 i = 0; i < customList.Count; i++)
            {
                // Content shows the string, and Tag holds its Int16 position, which GetValue reads
                // back as CustomDrawTypeIndex.
                combo.Items.Add(new ComboBoxItem { Content = customList[i], Tag = i });
            }
            // If the index is out of range, nothing is selected, and GetValue would then throw on
            // the null SelectedItem.
            if (selectedIndex >= 0 && selectedIndex < combo.Items.Count)
            {
                combo.SelectedIndex = selectedIndex;
            }
            // The selection is set before the handler is attached, so the initial selection does
            // not raise OnDataChanged.
            combo.SelectionChanged += CbxOnSelectionChanged;

            return combo;
        }

        /// <summary>
        /// Lists six display types, with the item equal to selected preselected. Each Tag holds the
        /// enum value that GetValue unboxes.
        /// </summary>
        private FrameworkElement GetDisplayTypeEditor(IndicatorDisplayType selected)
        {
            ComboBox combo = new ComboBox
            {
                Items ={
                new ComboBoxItem {Content = GetDescription(IndicatorDisplayType.MovingAverage), Tag = IndicatorDisplayType.MovingAverage, IsSelected = selected == IndicatorDisplayType.MovingAverage }
                , new ComboBoxItem {Content = GetDescription(IndicatorDisplayType.BreakOutLine), Tag = IndicatorDisplayType.BreakOutLine, IsSelected = selected == IndicatorDisplayType.BreakOutLine }
                , new ComboBoxItem {Content = GetDescription(IndicatorDisplayType.RibbonUp), Tag = IndicatorDisplayType.RibbonUp, IsSelected = selected == IndicatorDisplayType.RibbonUp }
                , new ComboBoxItem {Content = GetDescription(IndicatorDisplayType.RibbonDown), Tag = IndicatorDisplayType.RibbonDown, IsSelected = selected == IndicatorDisplayType.RibbonDown }
                , new ComboBoxItem {Content = GetDescription(IndicatorDisplayType.ChannelUp), Tag = IndicatorDisplayType.ChannelUp, IsSelected = selected == IndicatorDisplayType.ChannelUp }
                , new ComboBoxItem {Content = GetDescription(IndicatorDisplayType.ChannelDown), Tag = IndicatorDisplayType.ChannelDown, IsSelected = selected == IndicatorDisplayType.ChannelDown }
                }
            };
            combo.SelectionChanged += CbxOnSelectionChanged;

            return combo;
        }

        /// <summary>
        /// Falls back to the enum name when no DescriptionAttribute is present.
        /// </summary>
        private string GetDescription(Enum Enumeration)
        {
            string text = Enumeration.ToString();
            // Looks up the enum field named after the value and reads its DescriptionAttribute
            // without looking at inherited attributes.
            DescriptionAttribute[] attributes = (DescriptionAttribute[])Enumeration.GetType().GetField(text).GetCustomAttributes(typeof(DescriptionAttribute), false);

            // Only the first attribute is used. For example, a value with no attribute shows its
            // own name, such as "Lines".
            return (attributes.Length == 0) ? text : attributes[0].Description;
        }

        private FrameworkElement GetShowPropertyEditor(Boolean visibility, Boolean showValue)
        {
            CheckBox cbx = new CheckBox
            {
                Padding = new Thickness(3)
                , Margin = new Thickness(0, 18, 0, 10)
                , HorizontalAlignment = HorizontalAlignment.Right
                , VerticalAlignment = VerticalAlignment.Top
            };

            // The flag only hides the checkbox. GetValue still writes back its checked state.
            cbx.Visibility = visibility ? Visibility.Visible : Visibility.Collapsed;
            // IsChecked is set before the handlers are attached, so the initial state does not
            // raise OnDataChanged.
            cbx.IsChecked = showValue;
            // Both directions use the shared handler. The sender is a CheckBox, so the handler
            // only forwards OnDataChanged.
            cbx.Checked += CbxOnSelectionChanged;
            cbx.Unchecked += CbxOnSelectionChanged;
            return cbx;
        }

        /// <summary>
        /// Range 0..255 matches the byte fields it feeds back in GetValue.
        /// </summary>
        private FrameworkElement GetOpacityEditor(Int16 opacity)
        {
            // Minimum and Maximum make the slider coerce its value into 0..255. For example, a
            // starting opacity of 300 is shown as 255.
            Slider textbox = new Slider
            {
                Minimum = 0
                , Maximum = 255
                , Value = opacity
            };
            // ValueChanged fires repeatedly while the thumb is dragged, so OnDataChanged can be
            // raised many times during one drag.
            textbox.ValueChanged += CbxOnSelectionChanged;

            return textbox;
        }

        /// <summary>
        /// This single handler serves combos, checkboxes and sliders. Every change raises
        /// OnDataChanged before any visibility toggling.
        /// </summary>
        private void CbxOnSelectionChanged(Object sender, RoutedEventArgs args)
        {
            // The sender passed on is the control that changed, and the args are the original
            // event args.
            if (OnDataChanged != null)
            {
                OnDataChanged(sender, args);
            }
            ComboBox cbo = sender as ComboBox;
            // Sliders and checkboxes fail the ComboBox test, so for them only the event above
            // runs.
            if (cbo != null && cbo.Tag is TagData)
            {
                TagData tag = cbo.Tag as TagData;
                // Only a standard draw-type combo has a two-element RelatedElements array; custom
                // draw-type combos are tagged Int16 and never toggle the fill opacity row.
                if (tag != null && tag.Type == typeof(IndicatorDrawType) && tag.RelatedElements != null && tag.RelatedElements.Length == 2)
                {
                    // The selected item's Content is compared with the FillArea description
                    // computed by GetEnumDescription.
                    ComboBoxItem item = (ComboBoxItem)cbo.SelectedItem;
                    Visibility visibility = Visibility.Collapsed;
                    // The check compares the displayed text with the FillArea description. Both
                    // are built from DescriptionAttribute, so renaming that attribute keeps them
                    // in step, but two enum values with the same description would both show the
                    // fill opacity row.
                    if (item.Content.ToString() == GetEnumDescription(IndicatorDrawType.FillArea))
                    {
                        visibility = Visibility.Visible;
                    }
                    // Slot 0 holds the label and slot 1 the slider. For example, switching from
                    // Lines to FillArea shows both, and switching back to Steps collapses them
                    // again.
                    tag.RelatedElements[0].Visibility = visibility;
                    tag.RelatedElements[1].Visibility = visibility;
                }
            }
        }

        /// <summary>
        /// Works like GetDescription but is static and also checks for null. Both return the same
        /// text for a value, so the displayed text and the comparison text match.
        /// </summary>
        private static string GetEnumDescription(Enum value)
        {
            var fi = value.GetType().GetField(value.ToString());

            // Reads only attributes declared directly on the field. Inherited attributes are not
            // searched.
            var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);

            if (attributes != null && attributes.Length > 0)
                return attributes[0].Description;

            return value.ToString();
        }
    }
}
