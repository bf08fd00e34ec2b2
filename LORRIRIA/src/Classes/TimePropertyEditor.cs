/*
 * Builds a property-grid editor for a DateTime as two integer spinners, one for the hour and one
 * for the minute, laid out in a two-by-two grid beside right-aligned labels. Each spinner's change
 * is forwarded as OnDataChanged, and GetValue rebuilds the time from the two spinners. GetEditor
 * must run before GetValue, because the spinners and the starting time are created there.
 */
using LORRIRIA.PropertyGrid;
using System;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;

namespace LORRIRIA.Classes
{
    internal class TimePropertyEditor : ICustomEditor
    {
        private IntegerUpDown _hourUpDown;
        private IntegerUpDown _minuteUpDown;
        private DateTime _time;
        private System.Windows.Controls.Grid _grid;

        public event RoutedEventHandler OnDataChanged;

        public FrameworkElement GetEditor(object value, GetDefaulEditor defaulEditor, GetValueFromEditor valueFromEditor,
            ParseObject parseObject, string uid)
        {
            _grid = new Grid() { Margin = new Thickness(0,10,0,0) };

            
            // The value must be a boxed DateTime; any other type fails this cast.
            _time = (DateTime)value;

            // The ranges 0-23 and 0-59 keep the TimeSpan built in GetValue valid.
            _hourUpDown = new IntegerUpDown() { Minimum = 0, Increment = 1, Maximum = 23, Value = _time.Hour,Margin = new Thickness(10,3,20,3)};
            _minuteUpDown = new IntegerUpDown() { Minimum = 0, Increment = 1, Maximum = 59, Value = _time.Minute, Margin = new Thickness(10, 3, 20, 3) };

            // Both spinners carry the property's uid, so a handler of OnDataChanged can tell which
            // property changed from the sender.
            _hourUpDown.Uid = uid;
            _minuteUpDown.Uid = uid;

            _hourUpDown.ValueChanged += HOnValueChanged;
            _minuteUpDown.ValueChanged += HOnValueChanged;

            _grid.RowDefinitions.Add(new RowDefinition() {Height = GridLength.Auto});
            _grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            // The label column sizes to its text, and the spinner column takes the remaining
            // width.
            _grid.ColumnDefinitions.Add(new ColumnDefinition() {Width = GridLength.Auto});
            _grid.ColumnDefinitions.Add(new ColumnDefinition());

            var th = new TextBlock() {Text = "Hour:", TextAlignment = TextAlignment.Right, Margin = new Thickness(30, 3, 10, 3) };
            var tm = new TextBlock() { Text = "Minute:", TextAlignment = TextAlignment.Right, Margin = new Thickness(30, 3, 10, 3) };

            Grid.SetColumn(th,0);
            Grid.SetRow(th, 0);
            Grid.SetColumn(tm, 0);
            Grid.SetRow(tm, 1);

            Grid.SetColumn(_hourUpDown, 1);
            Grid.SetRow(_hourUpDown, 0);
            Grid.SetColumn(_minuteUpDown, 1);
            Grid.SetRow(_minuteUpDown, 1);


            _grid.Children.Add(th);
            _grid.Children.Add(tm);
            _grid.Children.Add(_hourUpDown);
            _grid.Children.Add(_minuteUpDown);
            return _grid;
        }

        private void HOnValueChanged(object sender, RoutedPropertyChangedEventArgs<object> args)
        {
            if (OnDataChanged != null)
            {
                OnDataChanged(sender, args);
            }
        }

        /// <summary>
        /// Result is today's date plus the chosen hour and minute, so the original date is never
        /// returned. A cleared spinner keeps the original hour or minute.
        /// </summary>
        public object GetValue()
        {
            DateTime res = DateTime.Now;
            // Example: the editor opens on 14:05 and the user sets the hour to 9, which gives
            // 09:05 today; if the hour spinner is cleared, the result is 14:05 today.
            TimeSpan ts = new TimeSpan(_hourUpDown.Value ?? _time.Hour, _minuteUpDown.Value ?? _time.Minute, 0);

            return res.Date+ts;
        }
    }
}
