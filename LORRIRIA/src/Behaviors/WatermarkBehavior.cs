/*
 * Forwards every text change of a TextBox to TextChangedCommand, with the current text as the
 * parameter, when CanExecute agrees. The first time the box gets focus, its text is cleared and
 * its font style set to normal, and Escape clears it at any time. Both clears are ordinary text
 * changes, so when the text was not already empty the command then receives an empty string.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using LORRIRIA.MVVM;

namespace LORRIRIA.Behaviors
{
    public class WatermarkBehavior : Behavior<TextBox>
    {
        private static readonly PropertyMetadata CommandMetaData = new PropertyMetadata(null);
        public static readonly DependencyProperty TextChangedCommandProperty = DependencyProperty.Register("TextChangedCommand", typeof (ICommand), typeof (WatermarkBehavior), CommandMetaData);

        public ICommand TextChangedCommand
        {
            get { return (ICommand) GetValue(TextChangedCommandProperty); }
            set { SetValue(TextChangedCommandProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.TextChanged += AssociatedObjectOnTextChanged;
            AssociatedObject.GotFocus += AssociatedObjectOnGotFocus;
            AssociatedObject.KeyUp += AssociatedObjectOnKeyUp;
        }

        private void AssociatedObjectOnKeyUp(object sender, KeyEventArgs e)
        {
            // Handled on key release; the clear goes through the TextChanged path like any edit.
            if(e.Key == Key.Escape)
            {
                AssociatedObject.Text = string.Empty;
            }
        }

        private void AssociatedObjectOnGotFocus(object sender, RoutedEventArgs routedEventArgs)
        {
            // Removed before acting so only the first focus clears the box; later focus keeps what
            // the user typed.
            AssociatedObject.GotFocus -= AssociatedObjectOnGotFocus;

            AssociatedObject.Text = string.Empty;
            AssociatedObject.FontStyle = FontStyles.Normal;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.TextChanged -= AssociatedObjectOnTextChanged;
            AssociatedObject.GotFocus -= AssociatedObjectOnGotFocus;
            AssociatedObject.KeyUp -= AssociatedObjectOnKeyUp;
        }

        private void AssociatedObjectOnTextChanged(object sender, TextChangedEventArgs e)
        {
            if(TextChangedCommand == null)
            {
                return;
            }

            // The same text is passed to CanExecute and Execute, so the command can reject a value
            // before acting on it.
            if(!TextChangedCommand.CanExecute(AssociatedObject.Text))
            {
                return;
            }
            TextChangedCommand.Execute(AssociatedObject.Text);
        }
    }
}
