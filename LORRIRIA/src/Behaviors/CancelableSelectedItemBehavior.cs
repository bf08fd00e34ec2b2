/*
 * Keeps a bindable SelectedItem in step with a Selector's selection and lets a command veto a
 * change. When the selection changes, the new item is sent in a Request to ChangeRequestCommand.
 * If the command sets IsCanceled, the selector is set back to the bound SelectedItem; otherwise
 * the new item is copied into SelectedItem. A change to SelectedItem from a binding is pushed to
 * the selector, and _isInternalSet stops each copy from setting off the opposite copy through the
 * events it raises.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interactivity;
using LORRIRIA.MVVM;

namespace LORRIRIA.Behaviors
{
    public class CancelableSelectedItemBehavior : Behavior<Selector>
    {
        /// <summary>
        /// True while either Update method is writing; both Update methods and the selection
        /// handler return at once while it is set.
        /// </summary>
        private bool _isInternalSet;
        private static readonly PropertyMetadata SelectedItemMetadata = new PropertyMetadata(null, SelectedItemChanged);
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof (object), typeof (CancelableSelectedItemBehavior), SelectedItemMetadata);

        private static void SelectedItemChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            ((CancelableSelectedItemBehavior) dependencyObject).OnSelectedItemChanged();
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); } 
        }

        private static readonly PropertyMetadata ChangeRequestMetadata = new PropertyMetadata(null);
        public static readonly DependencyProperty ChangeRequestCommandProperty = DependencyProperty.Register("ChangeRequestCommand", typeof (ICommand), typeof (CancelableSelectedItemBehavior), ChangeRequestMetadata);

        public ICommand ChangeRequestCommand
        {
            get { return (ICommand)GetValue(ChangeRequestCommandProperty); }
            set { SetValue(ChangeRequestCommandProperty, value); }
        }

        /// <summary>
        /// Passed to ChangeRequestCommand: NewValue is the newly selected item, and the command
        /// sets IsCanceled to undo that selection.
        /// </summary>
        public class Request
        {
            public bool IsCanceled { get; set; }
            public object NewValue { get; set; }
        }

        private void OnSelectedItemChanged()
        {
            UpdateOuterValue();
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SelectionChanged += AssociatedObjectOnSelectionChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.SelectionChanged -= AssociatedObjectOnSelectionChanged;
        }

        private void AssociatedObjectOnSelectionChanged(object sender, SelectionChangedEventArgs selectionChangedEventArgs)
        {
            if (_isInternalSet)
            {
                return;
            }

            // With no command, or one whose CanExecute returns false, the change is accepted
            // without asking.
            if(ChangeRequestCommand == null)
            {
                UpdateInnerValue();
                return;
            }

            var request = new Request {NewValue = AssociatedObject.SelectedItem};
            if(!ChangeRequestCommand.CanExecute(request))
            {
                UpdateInnerValue();
                return;
            }

            ChangeRequestCommand.Execute(request);

            // SelectedItem still holds the previous item here, so writing it back restores the old
            // selection; the SelectionChanged this raises is ignored through the flag.
            if (request.IsCanceled)
            {
                UpdateOuterValue();
                return;
            }

            UpdateInnerValue();
        }

        private void UpdateOuterValue()
        {
            if (_isInternalSet)
                return;

            _isInternalSet = true;
            try
            {
                AssociatedObject.SelectedItem = SelectedItem;
            }
            finally
            {
                _isInternalSet = false;
            }
        }

        private void UpdateInnerValue()
        {
            if (_isInternalSet)
                return;

            _isInternalSet = true;
            try
            {
                SelectedItem = AssociatedObject.SelectedItem;
            }
            finally
            {
                _isInternalSet = false;
            }
        }
    }
}
