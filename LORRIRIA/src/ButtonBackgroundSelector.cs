/*
 * Picks the background brush for a modifier-key button in a WPF binding. The bound value is the
 * current ShortCutModifiers combination, and the converter parameter is the ModifierKeys that the
 * button stands for. The converter returns the selected brush when the combination includes that
 * key, and the unselected brush otherwise.
 */
using System;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using LORRIRIA.Interfaces;

namespace LORRIRIA
{
    public class ButtonBackgroundSelector : IValueConverter
    {
        /// <summary>
        /// Both brushes are static and shared by every converter use. Their stops end at 0.53, so
        /// the last colour pads the rest of the gradient.
        /// </summary>
        public static Brush NotSelectedBackground = new LinearGradientBrush(
            new GradientStopCollection
                {
                    new GradientStop(Color.FromArgb(85, 217, 237, 255), 0),
                    new GradientStop(Color.FromArgb(85, 192, 222, 255), 0.444),
                    new GradientStop(Color.FromArgb(85, 175, 209, 248), 0.53),
                });

        /// <summary>
        /// The alpha of 170 is twice the unselected 85, so the selected state renders more opaque.
        /// </summary>
        public static Brush SelectedBackground = new LinearGradientBrush(
            new GradientStopCollection
                {
                    new GradientStop(Color.FromArgb(170, 255, 86, 86), 0),
                    new GradientStop(Color.FromArgb(170, 255, 69, 69), 0.444),
                    new GradientStop(Color.FromArgb(170, 255, 66, 66), 0.53),
                });

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing casts throw if the parameter is null, a XAML string rather than a
            // ModifierKeys value, or if the value isn't a ShortCutModifiers.
            var modifier = (ModifierKeys)parameter;
            var selectedModifier = (ShortCutModifiers)value;

            // Each block matches the combinations containing its key. For example, value
            // CtrlAndAlt returns selected for parameter Alt or Control, but unselected for Shift.
            if (modifier == ModifierKeys.Alt)
            {
                switch (selectedModifier)
                {
                    case ShortCutModifiers.Alt:
                    case ShortCutModifiers.CtrlAndAlt:
                    case ShortCutModifiers.ShiftAndAlt:
                        return SelectedBackground;
                    default:
                        return NotSelectedBackground;
                }
            }

            if (modifier == ModifierKeys.Shift)
            {
                switch (selectedModifier)
                {
                    case ShortCutModifiers.Shift:
                    case ShortCutModifiers.CtrlAndShift:
                    case ShortCutModifiers.ShiftAndAlt:
                        return SelectedBackground;
                    default:
                        return NotSelectedBackground;
                }
            }

            if (modifier == ModifierKeys.Control)
            {
                switch (selectedModifier)
                {
                    case ShortCutModifiers.Ctrl:
                    case ShortCutModifiers.CtrlAndShift:
                    case ShortCutModifiers.CtrlAndAlt:
                        return SelectedBackground;
                    default:
                        return NotSelectedBackground;
                }
            }

            // Other keys, such as Windows or None, are never shown as selected.
            return NotSelectedBackground;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Bindings using this converter must be one-way, since converting back throws.
            throw new NotImplementedException();
        }
    }
}
