using System;
using System.Collections.Generic;
using System.Windows.Data;
using LORRIRIA.Chart.Alerts;

namespace LORRIRIA.Converters
{
    /// <summary>
    /// Shows an alert condition by its display name, in lists and in the text of alert lines and
    /// comments.
    /// </summary>
    public class ConditionTypeToStringConverter : IValueConverter
    {
        /// <summary>
        /// Every condition an alert can have; None is not one of them.
        /// </summary>
        public static readonly Dictionary<Condition, string> ConditionTypeToName = new Dictionary<Condition, string>
        {
            {Condition.Crossing, "Crossing"},
            {Condition.CrossingUp, "Crossing Up"},
            {Condition.CrossingDown, "Crossing Down"},
            {Condition.More, "More Than"},
            {Condition.MoreEqual, "More Than or Equal"},
            {Condition.Less, "Less Than"},
            {Condition.LessEqual, "Less Than or Equal"},
            {Condition.Equal, "Equal"},
            {Condition.EnteringChannel, "Entering Channel"},
            {Condition.ExitingChannel, "Exiting Channel"},
            {Condition.InsideChannel, "Inside Channel"},
            {Condition.OutsideChannel, "Outside Channel"},
            {Condition.MoveUp, "Moving Up"},
            {Condition.MoveDown, "Moving Down"},
            {Condition.MoveUpPercent, "Moving Up %"},
            {Condition.MoveDownPercent, "Moving Down %"},
            {Condition.Time, "Time"},
            {Condition.CrossingIn, "Crossing In"},
            {Condition.CrossingOut, "Crossing Out"},
        };

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything that is not a named condition shows as it is.
            string name;
            if (value is Condition && ConditionTypeToName.TryGetValue((Condition)value, out name))
                return name;
            return value != null ? value.ToString() : String.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter works one way only.
            throw new NotImplementedException();
        }
    }
}
