/*
 * Modal dialog that binds to itself and exposes one AllBuys flag, which starts as true. The flag
 * raises PropertyChanged only when its value actually changes. OK closes the dialog with
 * DialogResult true and cancel with false, so the caller reads AllBuys after ShowDialog returns.
 */
using System.Windows;
using JetBrains.Annotations;

namespace LORRIRIA.Auto_Trading_System
{
    /// <summary>
    /// Interaction logic for wndCloseAction.xaml
    /// </summary>
    public partial class wndCloseAction : Window, System.ComponentModel.INotifyPropertyChanged
    {
        #region Fields

        private bool _allBuys;

        #endregion

        #region Properties

        public bool AllBuys
        {
            get { return _allBuys; }
            set
            {
                // Returning early for an equal value means no change notification is raised when
                // nothing changed.
                if (value.Equals(_allBuys)) return;
                _allBuys = value;
                OnPropertyChanged("AllBuys");
            }
        }

        #endregion

        #region Constructors 
        public wndCloseAction()
        {
            AllBuys = true;
            // DataContext is assigned before InitializeComponent, so bindings created while the
            // XAML loads resolve against this window at once.
            DataContext = this;
            InitializeComponent();
        }
        #endregion
        #region EventHandlers
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local keeps the null check and the call on the same value,
            // even if a subscriber detaches between them.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        #endregion

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
