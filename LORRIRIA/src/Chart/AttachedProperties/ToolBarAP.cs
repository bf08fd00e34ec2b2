using System.Windows;

namespace LORRIRIA.AttachedProperties
{
    /// <summary>
    /// Attached flag of a chart toolbar: true shows the toolbar folded into one button.
    /// </summary>
    public static class ToolBarAP
    {
        public static readonly DependencyProperty ShouldBeWrappedProperty = DependencyProperty.RegisterAttached(
            "ShouldBeWrapped", typeof(bool), typeof(ToolBarAP), new FrameworkPropertyMetadata(false));

        public static void SetShouldBeWrapped(DependencyObject element, bool value)
        {
            element.SetValue(ShouldBeWrappedProperty, value);
        }

        public static bool GetShouldBeWrapped(DependencyObject element)
        {
            return (bool)element.GetValue(ShouldBeWrappedProperty);
        }
    }
}
