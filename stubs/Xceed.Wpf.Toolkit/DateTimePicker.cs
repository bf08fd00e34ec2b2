// Stand-in for the date and time picker of the Xceed Extended WPF Toolkit (Xceed.Wpf.Toolkit): a text box
// that shows its nullable Value through ConvertValueToText and takes a typed date back through
// ConvertTextToValue (both in CultureInfo) when it loses focus or Enter is pressed, and raises ValueChanged
// with the old and new value.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A bare text box in this stub. The toolkit's picker adds a drop-down calendar and a Format
    /// setting, while here the value always shows through DateTime.ToString with CultureInfo, in
    /// the culture's short date and long time pattern.
    /// </summary>
    public class DateTimePicker : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(DateTime?), typeof(DateTimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(DateTimePicker));

        public DateTimePicker()
        {
            CultureInfo = CultureInfo.CurrentCulture;
        }

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public CultureInfo CultureInfo { get; set; }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (DateTimePicker)d;
            picker.ShowValue();
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        protected virtual DateTime? ConvertTextToValue(string text)
        {
            DateTime value;
            return DateTime.TryParse(text, CultureInfo, DateTimeStyles.None, out value) ? value : (DateTime?)null;
        }

        protected virtual string ConvertValueToText()
        {
            return Value.HasValue ? Value.Value.ToString(CultureInfo) : string.Empty;
        }

        private void ShowValue()
        {
            Text = ConvertValueToText();
        }

        private void TakeText()
        {
            if (string.IsNullOrWhiteSpace(Text))
                Value = null;
            else
            {
                var value = ConvertTextToValue(Text);
                if (value.HasValue)
                    Value = value;
            }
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
            base.OnPreviewKeyDown(e);
        }
    }
}
