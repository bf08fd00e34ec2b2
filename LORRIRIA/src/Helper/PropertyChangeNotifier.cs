/*
 * Callers subscribe to ValueChanged after construction, so the change made as the constructor's
 * binding first reads the source's current value can happen before any handler is attached.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace LORRIRIA.Helper
{
    /// <summary>
    /// Raises ValueChanged whenever the watched dependency property of the source changes: a
    /// one-way binding from the property feeds this object's own Value property.
    /// </summary>
    public class PropertyChangeNotifier : DependencyObject
    {
        /// <summary>
        /// The default is null, and WPF calls OnValueChanged only when the new value differs from
        /// the old one, so a source that sets its current value again raises nothing.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(PropertyChangeNotifier),
                                        new FrameworkPropertyMetadata(null, OnValueChanged));

        public PropertyChangeNotifier(DependencyObject propertySource, DependencyProperty property)
        {
            // A path built from the DependencyProperty object itself, not from a name string, also
            // resolves attached properties.
            var binding = new Binding
                              {
                                  Path = new PropertyPath(property),
                                  Mode = BindingMode.OneWay,
                                  Source = propertySource
                              };
            BindingOperations.SetBinding(this, ValueProperty, binding);
        }

        public event EventHandler ValueChanged;

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var notifier = (PropertyChangeNotifier)d;
            // The handler is copied first, so an unsubscribe between the null check and the call
            // cannot leave a null delegate to invoke.
            var handler = notifier.ValueChanged;
            if (handler != null) handler(notifier, EventArgs.Empty);
        }
    }
}
