/*
 * Builds a WPF colour picker in code: a toggle button showing a bordered swatch, and a pop-up
 * under it with one palette button per Colors property, sorted by name, above a text box. Checking
 * the button opens the pop-up, opening fills the box, and closing unchecks the button. A palette
 * click and Enter in the box both go through Pick. Every change of the Color property, whether
 * from Pick, code or a binding, passes through OnColorPropertyChanged, which repaints the swatch
 * and raises ColorChanged.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace LORRIRIA.ColorPicker
{
    /// <summary>
    /// A swatch button showing Color. Clicking it opens a pop-up with the named colours and a box
    /// that takes a colour as text ("#AARRGGBB", "#RRGGBB" or a colour name). Picking one sets Color,
    /// closes the pop-up and raises ColorChanged; so does any other change of Color.
    /// </summary>
    public class PopUpColorPicker : UserControl
    {
        /// <summary>
        /// A binding without an explicit mode writes picks back to its source. WPF calls the
        /// callback only when the value differs, so re-picking the current colour raises nothing.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(PopUpColorPicker),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnColorPropertyChanged));

        private readonly ToggleButton _button;
        private readonly Border _swatch;
        private readonly Popup _popup;
        private readonly TextBox _text;

        public PopUpColorPicker()
        {
            _swatch = new Border
            {
                Width = 40,
                Height = 14,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Background = new SolidColorBrush(Color)
            };
            _button = new ToggleButton { Content = _swatch, HorizontalAlignment = HorizontalAlignment.Left, Padding = new Thickness(2) };

            // Each cell is 16 wide plus a margin of 1 on each side, 18 in all, so 16 × 18 = 288
            // fits 16 cells per row.
            var palette = new WrapPanel { Width = 16 * 18 };
            foreach (var named in typeof(Colors).GetProperties().OrderBy(p => p.Name))
            {
                var color = (Color)named.GetValue(null, null);
                var cell = new Button
                {
                    Width = 16,
                    Height = 16,
                    Margin = new Thickness(1),
                    ToolTip = named.Name,
                    Background = new SolidColorBrush(color),
                    Tag = color
                };
                cell.Click += (s, e) => Pick((Color)((Button)s).Tag);
                palette.Children.Add(cell);
            }

            _text = new TextBox { Margin = new Thickness(0, 4, 0, 0) };
            _text.KeyDown += Text_OnKeyDown;

            var content = new StackPanel { Margin = new Thickness(4) };
            content.Children.Add(palette);
            content.Children.Add(_text);

            _popup = new Popup
            {
                PlacementTarget = _button,
                Placement = PlacementMode.Bottom,
                StaysOpen = false,
                Child = new Border { Background = SystemColors.WindowBrush, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = content }
            };
            // Color.ToString gives the #AARRGGBB form, so the box starts with text that Enter
            // parses back to the same colour.
            _popup.Opened += (s, e) => _text.Text = Color.ToString();
            _popup.Closed += (s, e) => _button.IsChecked = false;
            _button.Checked += (s, e) => _popup.IsOpen = true;

            var root = new Grid();
            root.Children.Add(_button);
            root.Children.Add(_popup);
            Content = root;
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public event EventHandler<ColorChangedEventArgs> ColorChanged;

        private static void OnColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (PopUpColorPicker)d;
            var color = (Color)e.NewValue;
            picker._swatch.Background = new SolidColorBrush(color);
            var handler = picker.ColorChanged;
            if (handler != null)
                handler(picker, new ColorChangedEventArgs(color));
        }

        /// <summary>
        /// Color is set while the pop-up is still open, and the pop-up closes even when the colour
        /// is unchanged.
        /// </summary>
        private void Pick(Color color)
        {
            Color = color;
            _popup.IsOpen = false;
        }

        /// <summary>
        /// Enter takes the typed colour; text that names no colour is left in the box and changes nothing.
        /// </summary>
        private void Text_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
                return;
            // Enter is marked handled before parsing, so it is consumed even when the text is
            // rejected.
            e.Handled = true;
            object parsed;
            try
            {
                // Trim lets surrounding spaces through; a FormatException leaves Color and the box
                // untouched.
                parsed = ColorConverter.ConvertFromString(_text.Text.Trim());
            }
            catch (FormatException)
            {
                return;
            }
            if (parsed is Color)
                Pick((Color)parsed);
        }
    }
}
