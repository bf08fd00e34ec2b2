using System.Windows;
using System.Windows.Input;

namespace LORRIRIA.Chart.CustomMenu.ViewModels
{
    /// <summary>
    /// An entry of a toolbar element's context menu, either a command or a check box bound to a
    /// chart property.
    /// </summary>
    public class ContextItemViewModel : DependencyObject
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            "IsChecked", typeof(bool), typeof(ContextItemViewModel), new PropertyMetadata(false));

        /// <param name="owner">The group or item whose context menu holds this entry; nothing reads it.</param>
        public ContextItemViewModel(object owner)
        {
        }

        public string Id { get; set; }

        public string Header { get; set; }

        public bool IsCheckable { get; set; }

        public ICommand Command { get; set; }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }
    }
}
