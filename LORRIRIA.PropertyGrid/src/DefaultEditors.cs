/*
 * Builds the default WPF editor for a PropertyItem and reads its value back. Create picks a
 * control from the property's underlying type, with Nullable unwrapped. It seeds the control with
 * the current value and wires the control's change events to the caller's changed callback,
 * passing the editor. GetValue later recognises the control by its class and hands its raw content
 * to PropertyItems.ConvertTo for the target type. The two methods must therefore agree on the set
 * of control classes: for any other editor, GetValue returns null.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LORRIRIA.ColorPicker;
using Xceed.Wpf.Toolkit;

namespace LORRIRIA.PropertyGrid
{
    /// <summary>
    /// The editors the grid gives a value when no CustomEditor is named: a colour picker for a
    /// Color, a check box for a bool, a drop-down of an enum's members (by their Description, if any), an IntegerUpDown for whole numbers,
    /// a DoubleUpDown for the others (within NumericUpDown's range and step, in StringFormat's
    /// format), and a text box through the type's converter for anything else.
    /// </summary>
    internal static class DefaultEditors
    {
        public static FrameworkElement Create(PropertyItem item, Action<FrameworkElement> changed)
        {
            // Unwrapping Nullable<T> gives an int? property the same IntegerUpDown as int, while a
            // null value still flows through value.
            var type = Nullable.GetUnderlyingType(item.PropertyType) ?? item.PropertyType;
            var value = item.Value;
            // Read once up front; only the two numeric branches use it.
            var range = item.GetAttribute<NumericUpDownAttribute>();
            FrameworkElement editor;

            if (type == typeof(Color))
            {
                // A value that isn't a Color, such as null for a Color? property, shows black.
                var picker = new PopUpColorPicker { Color = value is Color ? (Color)value : Colors.Black };
                picker.ColorChanged += (s, e) => changed(picker);
                editor = picker;
            }
            else if (type == typeof(bool))
            {
                // Null or a non-bool value starts unchecked; both Checked and Unchecked are wired
                // because each fires for only one direction.
                var check = new CheckBox { IsChecked = value is bool && (bool)value, VerticalAlignment = VerticalAlignment.Center };
                check.Checked += (s, e) => changed(check);
                check.Unchecked += (s, e) => changed(check);
                editor = check;
            }
            else if (type.IsEnum)
            {
                var combo = new ComboBox();
                foreach (var member in Enum.GetValues(type))
                {
                    // Looks up the enum field by the member's name to read its
                    // DescriptionAttribute; the member itself goes in Tag, so GetValue returns the
                    // enum value rather than the display text.
                    var description = (DescriptionAttribute)Attribute.GetCustomAttribute(type.GetField(member.ToString()), typeof(DescriptionAttribute));
                    combo.Items.Add(new ComboBoxItem { Content = description == null ? member.ToString() : description.Description, Tag = member });
                    // When no member equals the current value (null, for instance), nothing is
                    // selected.
                    if (member.Equals(value))
                        combo.SelectedIndex = combo.Items.Count - 1;
                }
                // Wired after the loop, so setting SelectedIndex while filling the list doesn't
                // call changed.
                combo.SelectionChanged += (s, e) => changed(combo);
                editor = combo;
            }
            else if (type == typeof(int) || type == typeof(uint) || type == typeof(short) || type == typeof(ushort)
                     || type == typeof(byte) || type == typeof(sbyte) || type == typeof(long) || type == typeof(ulong))
            {
                var number = new IntegerUpDown();
                if (range != null)
                {
                    // The control holds int, so the attribute's bounds are clamped into int's
                    // range; e.g. a Minimum of -1e12 becomes int.MinValue.
                    number.Minimum = (int)Math.Max(range.Minimum, int.MinValue);
                    number.Maximum = (int)Math.Min(range.Maximum, int.MaxValue);
                    // An increment under 1, e.g. 0.5 cast to 0, becomes 1 so the spinner always
                    // moves.
                    number.Increment = Math.Max(1, (int)range.Increment);
                }
                else
                {
                    // Without an attribute, the bounds come from the type's own MinValue and
                    // MaxValue fields by reflection, clamped to int: a byte gets 0..255, and a
                    // uint's 4294967295 is cut to int.MaxValue.
                    number.Minimum = (int)Math.Max(Convert.ToDouble(type.GetField("MinValue").GetValue(null)), int.MinValue);
                    number.Maximum = (int)Math.Min(Convert.ToDouble(type.GetField("MaxValue").GetValue(null)), int.MaxValue);
                }
                // Clamps through double before the cast, so a long above int.MaxValue shows as
                // int.MaxValue instead of wrapping; a null value stays null.
                number.Value = value == null ? (int?)null : (int)Math.Max(Math.Min(Convert.ToDouble(value), int.MaxValue), int.MinValue);
                number.ValueChanged += (s, e) => changed(number);
                editor = number;
            }
            else if (type == typeof(double) || type == typeof(float) || type == typeof(decimal))
            {
                var number = new DoubleUpDown();
                // Unlike the integer branch, without an attribute the DoubleUpDown keeps its own
                // default bounds and step.
                if (range != null)
                {
                    number.Minimum = range.Minimum;
                    number.Maximum = range.Maximum;
                    number.Increment = range.Increment;
                }
                var format = item.GetAttribute<StringFormatAttribute>();
                if (format != null)
                    number.FormatString = format.Format;
                // Float and decimal values are shown as double, so a decimal can lose digits
                // beyond double precision.
                number.Value = value == null ? (double?)null : Convert.ToDouble(value);
                number.ValueChanged += (s, e) => changed(number);
                editor = number;
            }
            else
            {
                // Any other type, string included, is edited as text through its TypeConverter.
                var converter = TypeDescriptor.GetConverter(type);
                // The box is read-only when text can't be converted back to the type; a string
                // property is always writable.
                var box = new TextBox
                {
                    Text = value == null ? string.Empty : converter.ConvertToString(value),
                    IsReadOnly = type != typeof(string) && !converter.CanConvertFrom(typeof(string))
                };
                // Changes are reported when the box loses focus or Enter is pressed, not on each
                // keystroke; pressing Enter and then leaving the box reports twice.
                box.LostFocus += (s, e) => changed(box);
                box.KeyDown += (s, e) =>
                {
                    if (e.Key == System.Windows.Input.Key.Enter)
                        changed(box);
                };
                editor = box;
            }

            // A null UID becomes an empty string.
            editor.Uid = item.UID ?? string.Empty;
            return editor;
        }

        /// <summary>
        /// The value of type held by an editor that Create built. Text that the type's converter
        /// can't read throws.
        /// </summary>
        public static object GetValue(Type type, FrameworkElement editor)
        {
            object value;
            // Tests the control classes that Create can return; a CheckBox whose IsChecked is null
            // reads as false.
            if (editor is PopUpColorPicker)
                value = ((PopUpColorPicker)editor).Color;
            else if (editor is CheckBox)
                value = ((CheckBox)editor).IsChecked == true;
            else if (editor is ComboBox)
            {
                var selected = ((ComboBox)editor).SelectedItem as ComboBoxItem;
                // Nothing selected gives null; otherwise it gives the enum member stored in Tag.
                value = selected == null ? null : selected.Tag;
            }
            else if (editor is IntegerUpDown)
                value = ((IntegerUpDown)editor).Value;
            else if (editor is DoubleUpDown)
                value = ((DoubleUpDown)editor).Value;
            else if (editor is TextBox)
                value = ((TextBox)editor).Text;
            else
                return null;

            // The raw control value (int?, double?, string, Color, bool or an enum member) is
            // passed to PropertyItems.ConvertTo to reach the property's own type.
            return PropertyItems.ConvertTo(value, type);
        }
    }
}
