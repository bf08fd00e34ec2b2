using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using LORRIRIA.DataManager;
using LORRIRIA.Interfaces;
using LORRIRIA.MVVM;

namespace LORRIRIA.Auto_Trading_System
{
    /// <summary>
    /// The actions waiting for confirmation (added from any thread, under a lock on the
    /// collection, and notified on the pop-up's thread). The pop-up shows while any waits; Confirm takes the alert's action, Reject drops
    /// it.
    /// </summary>
    public class ConfirmationPopupViewModel
    {
        private readonly IDataManager _dataManager;
        private readonly wndAtsConfirmationPopup _view;

        public AsyncObservableCollection<ConfirmationViewModel> Confirmations { get; private set; }

        public ICommand ConfirmCommand { get; private set; }

        public ICommand RejectCommand { get; private set; }

        public ConfirmationPopupViewModel(IDataManager dataManager, wndAtsConfirmationPopup view)
        {
            _dataManager = dataManager;
            _view = view;
            Confirmations = new AsyncObservableCollection<ConfirmationViewModel>();
            Confirmations.CollectionChanged += ConfirmationsOnCollectionChanged;
            ConfirmCommand = new DelegateCommand(Confirm_Execute);
            RejectCommand = new DelegateCommand(o => Remove((ConfirmationViewModel)o));
        }

        private void ConfirmationsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Confirmations.Count > 0)
                _view.Show();
            else
                _view.Hide();
        }

        /// <summary>
        /// The action is taken only while its symbol has quotes; otherwise it stays in the list.
        /// </summary>
        private void Confirm_Execute(object o)
        {
            var confirmation = (ConfirmationViewModel)o;
            var selection = confirmation.Alert.GetSelection();
            if (selection != null && _dataManager.TryGetLastQuote(selection.Symbol) == null)
            {
                MessageBox.Show(string.Format("There is no quote for {0} yet.", selection.Symbol), "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            Remove(confirmation);
            confirmation.Alert.ExecuteTradingAction();
        }

        /// <summary>
        /// Runs on the pop-up's thread without the lock: a thread adding under the lock waits for
        /// this thread to take its notification.
        /// </summary>
        private void Remove(ConfirmationViewModel confirmation)
        {
            Confirmations.Remove(confirmation);
        }
    }
}
