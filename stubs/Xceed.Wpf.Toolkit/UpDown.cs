// Stand-in for the numeric up-down boxes of the Xceed Extended WPF Toolkit (Xceed.Wpf.Toolkit), which no
// package registry serves: a text box that shows its nullable Value in FormatString, takes a typed value
// back when it loses focus or Enter is pressed, steps it by Increment with the Up and Down keys, keeps it
// within Minimum and Maximum, and raises ValueChanged with the old and new value.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// In this stub only the Up and Down keys step the value, and text is shown and parsed in the
    /// current culture. The toolkit's up-down controls also step through spinner buttons and the
    /// mouse wheel, and have a CultureInfo property of their own.
    /// </summary>
    public abstract class UpDownBase<T> : TextBox where T : struct, IComparable<T>, IFormattable
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T?), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(T), typeof(UpDownBase<T>),
            new PropertyMetadata(default(T), OnRangeChanged));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(T), typeof(UpDownBase<T>),
            new PropertyMetadata(default(T), OnRangeChanged));
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register("Increment", typeof(T), typeof(UpDownBase<T>));
        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register("FormatString", typeof(string), typeof(UpDownBase<T>),
            new PropertyMetadata(string.Empty, (d, e) => ((UpDownBase<T>)d).ShowValue()));
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        protected UpDownBase(T minimum, T maximum, T increment)
        {
            Minimum = minimum;
            Maximum = maximum;
            Increment = increment;
        }

        public T? Value
        {
            get { return (T?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public T Minimum
        {
            get { return (T)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public T Maximum
        {
            get { return (T)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public T Increment
        {
            get { return (T)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        protected abstract T Add(T value, T step, int sign);

        protected abstract bool TryParse(string text, out T value);

        private static object CoerceValue(DependencyObject d, object value)
        {
            var box = (UpDownBase<T>)d;
            if (value == null)
                return null;
            var v = (T)value;
            if (v.CompareTo(box.Minimum) < 0)
                return box.Minimum;
            if (v.CompareTo(box.Maximum) > 0)
                return box.Maximum;
            return v;
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (UpDownBase<T>)d;
            box.ShowValue();
            box.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        private void ShowValue()
        {
            Text = Value.HasValue ? Value.Value.ToString(string.IsNullOrEmpty(FormatString) ? null : FormatString, CultureInfo.CurrentCulture) : string.Empty;
        }

        private void TakeText()
        {
            T parsed;
            if (string.IsNullOrWhiteSpace(Text))
                Value = null;
            else if (TryParse(Text, out parsed))
                Value = parsed;
            ShowValue();
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            TakeText();
            base.OnLostFocus(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                TakeText();
            else if (e.Key == Key.Up || e.Key == Key.Down)
            {
                TakeText();
                Value = Add(Value ?? Minimum, Increment, e.Key == Key.Up ? 1 : -1);
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }
    }

    public class DoubleUpDown : UpDownBase<double>
    {
        public DoubleUpDown() : base(double.MinValue, double.MaxValue, 1)
        {
        }

        protected override double Add(double value, double step, int sign)
        {
            return value + sign * step;
        }

        protected override bool TryParse(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value);
        }
    }

    public class IntegerUpDown : UpDownBase<int>
    {
        public IntegerUpDown() : base(int.MinValue, int.MaxValue, 1)
        {
        }

        protected override int Add(int value, int step, int sign)
        {
            return value + sign * step;
        }

        protected override bool TryParse(string text, out int value)
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value);
        }
    }

    public class DecimalUpDown : UpDownBase<decimal>
    {
        public DecimalUpDown() : base(decimal.MinValue, decimal.MaxValue, 1)
        {
        }

        protected override decimal Add(decimal value, decimal step, int sign)
        {
            return value + sign * step;
        }

        protected override bool TryParse(string text, out decimal value)
        {
            return decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out value);
        }
    }
}
