/*
 * Runs LoadedCommand with a null parameter, if CanExecute allows, the first time the element
 * raises Loaded.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace LORRIRIA.Behaviors
{
    public class LoadBehavior : Behavior<FrameworkElement>
    {
        public ICommand LoadedCommand
        {
            get { return ( ICommand ) GetValue ( LoadedCommandProperty ); }
            set { SetValue ( LoadedCommandProperty , value ); }
        }

        public static readonly DependencyProperty LoadedCommandProperty = DependencyProperty.Register ( "LoadedCommand" , typeof ( ICommand ) , typeof ( LoadBehavior ) , new PropertyMetadata ( null ) );

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += AssociatedObjectOnLoaded;
        }

        private void AssociatedObjectOnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Unsubscribing first makes this one-shot. Later Loaded events, such as when the
            // element is re-added to the visual tree, never run the command, and a null command at
            // that moment ends it too.
            AssociatedObject.Loaded -= AssociatedObjectOnLoaded;

            if(LoadedCommand == null)
            {
                return;
            }

            if (LoadedCommand.CanExecute(null))
            {
                LoadedCommand.Execute(null);    
            }
        }
    }
}
