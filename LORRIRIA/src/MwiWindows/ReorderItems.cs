using System;
using System.Windows;
using System.Windows.Input;

namespace LORRIRIA.MwiWindows
{
    /// <summary>
    /// Parameter of a reorder command: the item dragged (Source) and the item it was dropped on
    /// (Target). The attached Command property makes an element draggable onto its siblings: a
    /// drag carries the element's DataContext and a drop on another such element executes the
    /// command with both data contexts.
    /// </summary>
    public class ReorderItems
    {
        public object Source { get; set; }

        public object Target { get; set; }

        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached(
            "Command", typeof(ICommand), typeof(ReorderItems), new PropertyMetadata(null, OnCommandChanged));

        public static ICommand GetCommand(DependencyObject element)
        {
            return (ICommand)element.GetValue(CommandProperty);
        }

        public static void SetCommand(DependencyObject element, ICommand value)
        {
            element.SetValue(CommandProperty, value);
        }

        private static readonly string DataFormat = typeof(ReorderItems).FullName;

        /// <summary>
        /// Where the left button went down; a drag starts only once the mouse has moved the system
        /// drag distance from there, so a plain click stays a click.
        /// </summary>
        private static Point? _pressedAt;

        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as FrameworkElement;
            if (element == null)
                return;

            element.PreviewMouseLeftButtonDown -= ElementOnPreviewMouseLeftButtonDown;
            element.PreviewMouseMove -= ElementOnPreviewMouseMove;
            element.Drop -= ElementOnDrop;
            if (e.NewValue == null)
                return;

            element.AllowDrop = true;
            element.PreviewMouseLeftButtonDown += ElementOnPreviewMouseLeftButtonDown;
            element.PreviewMouseMove += ElementOnPreviewMouseMove;
            element.Drop += ElementOnDrop;
        }

        private static void ElementOnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _pressedAt = e.GetPosition(null);
        }

        private static void ElementOnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            var element = (FrameworkElement)sender;
            if (e.LeftButton != MouseButtonState.Pressed || element.DataContext == null || _pressedAt == null)
                return;

            var moved = e.GetPosition(null) - _pressedAt.Value;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            _pressedAt = null;
            DragDrop.DoDragDrop(element, new DataObject(DataFormat, element.DataContext), DragDropEffects.Move);
        }

        private static void ElementOnDrop(object sender, DragEventArgs e)
        {
            var element = (FrameworkElement)sender;
            if (!e.Data.GetDataPresent(DataFormat))
                return;

            var source = e.Data.GetData(DataFormat);
            // Dropping an item on itself is not a reorder.
            if (source == null || Equals(source, element.DataContext))
                return;

            var command = GetCommand(element);
            var items = new ReorderItems { Source = source, Target = element.DataContext };
            if (command != null && command.CanExecute(items))
                command.Execute(items);
            e.Handled = true;
        }
    }
}
