/*
 * Two property-grid editors implement ICustomEditor: one picks a font from the system font
 * families, the other sets opacity with a slider. GetEditor builds a new WPF control, keeps it in
 * a field and hooks its change event to OnDataChanged, so the host hears each edit. The host then
 * calls GetValue to read the current choice from that stored control. Before GetEditor runs,
 * GetValue returns a default instead.
 */
using LORRIRIA.PropertyGrid;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using LORRIRIA.Interfaces;
using System.Runtime.CompilerServices;

namespace LORRIRIA.Custom_Controls
{
    public class FontNamePropertyEditor : ICustomEditor
    {
        private ComboBox _cmbFont;
        public event RoutedEventHandler OnDataChanged;

        public FrameworkElement GetEditor(object value, GetDefaulEditor defaulEditor, GetValueFromEditor valueFromEditor,
            ParseObject parseObject, string uid)
        {
            // Each call builds a new combo box and replaces the field, so GetValue reads only the
            // most recently built editor.
            _cmbFont = new ComboBox
            {
                ItemsSource = Fonts.SystemFontFamilies,
                Margin = new Thickness(10, 5, 5, 3)
            };
            // A null value leaves the list with no selection.
            if (value != null)
                _cmbFont.SelectedValue = new FontFamily(value.ToString());

            _cmbFont.SelectionChanged += _Cmb_SelectionChanged;
            return _cmbFont;
        }

        private void _Cmb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection event arguments are passed through unchanged to subscribers.
            if (OnDataChanged != null)
                OnDataChanged(sender, e);
        }

        public object GetValue()
        {
            // Returns the family's ToString text, or an empty string when there is no editor yet
            // or nothing is selected.
            if (_cmbFont != null && _cmbFont.SelectedValue != null)
                return _cmbFont.SelectedValue.ToString();
            return string.Empty;
        }
    }

    public class OpacityPropertyEditor : ICustomEditor
    {
        private Slider _Slider;
        public event RoutedEventHandler OnDataChanged;

        public FrameworkElement GetEditor(object value, GetDefaulEditor defaulEditor, GetValueFromEditor valueFromEditor,
            ParseObject parseObject, string uid)
        {
            // The unboxing cast needs a boxed double; null or any other type throws.
            var val = (double)value;
            // Opacity runs from 0 to 1; arrow keys step 0.01 and page keys 0.1.
            _Slider = new Slider
            {
                Minimum = 0,
                Maximum = 1,
                SmallChange = 0.01,
                LargeChange = 0.1,
                Value = val,
                Margin = new Thickness(10, 5, 5, 3)
            };

            _Slider.ValueChanged += _Slider_ValueChanged;
            return _Slider;
        }

        private void _Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Unlike the font editor, this handler passes null event arguments, so subscribers
            // must accept a null e.
            if (OnDataChanged != null)
                OnDataChanged(sender, null);
        }

        public object GetValue()
        {
            // Before the editor is built this reports 0, fully transparent.
            return _Slider == null ? 0.0 : _Slider.Value;
        }
    }
}
