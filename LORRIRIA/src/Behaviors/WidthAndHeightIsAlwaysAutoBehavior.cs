/*
 * Keeps a ToolBar sized to its content by turning any fixed Width or Height back to NaN, WPF's
 * auto value, whenever one is set. Two PropertyChangeNotifier objects, held in fields for the
 * behavior's lifetime, report changes to the two properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using LORRIRIA.Helper;

namespace LORRIRIA.Behaviors
{
    public class WidthAndHeightIsAlwaysAutoBehavior : Behavior<ToolBar>
    {
        private PropertyChangeNotifier _widthNotifier;
        private PropertyChangeNotifier _heightNotifier;

        protected override void OnAttached()
        {
            base.OnAttached();

            _widthNotifier = new PropertyChangeNotifier(AssociatedObject, FrameworkElement.WidthProperty);
            _widthNotifier.ValueChanged += WidthChanged;

            _heightNotifier = new PropertyChangeNotifier(AssociatedObject, FrameworkElement.HeightProperty);
            _heightNotifier.ValueChanged += HeightChanged;

            // At attach only Width is reset; Height is reset the next time it changes.
            SetWidthToAuto();
        }

        private void HeightChanged(object sender, EventArgs e)
        {
            SetHeightToAuto();
        }

        private void WidthChanged(object sender, EventArgs eventArgs)
        {
            SetWidthToAuto();
        }

        private void SetWidthToAuto()
        {
            // The NaN check ends the cycle: writing NaN raises another change, whose handler then
            // finds NaN and does nothing.
            if (!double.IsNaN(AssociatedObject.Width))
            {
                AssociatedObject.Width = double.NaN;
            }
        }

        private void SetHeightToAuto()
        {
            if (!double.IsNaN(AssociatedObject.Height))
            {
                AssociatedObject.Height = double.NaN;
            }
        }
    }
}
