/*
 * Chooses a row style by item type. CustomIndicator and its subclasses get IndicatorStyle, plain
 * strings get ValueStyle, null gets no style, and everything else falls back to the base selector.
 */
using System.Windows;
using System.Windows.Controls;
using LORRIRIA.Indicators;

namespace LORRIRIA.Selectors
{
    public class SeriesStyleSelector : StyleSelector
    {
        #region Public Properties

        public Style IndicatorStyle { get; set; }
        public Style ValueStyle { get; set; }

        #endregion

        #region Public Methods and Operators

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item == null)
                return null;

            var t = item.GetType();
            // IsAssignableFrom lets derived indicator types match, while the string check below
            // matches that exact type only.
            if (typeof(CustomIndicator).IsAssignableFrom(t))
            {
                return IndicatorStyle;
            }
            if (t == typeof(string))
            {
                return ValueStyle;
            }
            return base.SelectStyle(item, container);
        }

        #endregion
    }
}
