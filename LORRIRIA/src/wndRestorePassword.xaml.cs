using System;
using System.ComponentModel;
using System.Windows;

namespace LORRIRIA
{
    /// <summary>
    /// The password restore dialog; the DataContext is the RestorePasswordViewModel, and the dialog
    /// closes when the view model sets its DialogResult.
    /// </summary>
    public partial class wndRestorePassword : Window
    {
        public wndRestorePassword()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var old = e.OldValue as RestorePasswordViewModel;
            if (old != null)
                old.PropertyChanged -= ViewModelOnPropertyChanged;
            var vm = e.NewValue as RestorePasswordViewModel;
            if (vm != null)
                vm.PropertyChanged += ViewModelOnPropertyChanged;
        }

        /// <summary>
        /// The view model answers on a pool thread, so the result is passed to the UI thread.
        /// </summary>
        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "DialogResult")
                return;
            var result = ((RestorePasswordViewModel)sender).DialogResult;
            if (result.HasValue)
                Dispatcher.BeginInvoke(new Action(() => DialogResult = result));
        }
    }
}
