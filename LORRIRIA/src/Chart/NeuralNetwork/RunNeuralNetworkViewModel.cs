/*
 * Backs a dialog where the user moves series names between an available list and a selected list
 * before accepting. Four commands move either the highlighted name or every name between the two
 * ObservableCollections. Each command's can-execute test reads a collection count or the current
 * highlight, so it reports false when there is nothing to move. OK reports false until at least
 * one series is selected, and Cancel sets DialogResult to false. Both collections start empty, so
 * whatever fills them must do so after construction.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using LORRIRIA.MVVM;

namespace LORRIRIA.Chart.NeuralNetwork
{
    public class RunNeuralNetworkViewModel : DialogViewModel
    {
        public RunNeuralNetworkViewModel()
        {
            Caption = "Neural Network System";

            AvaiableSeriesCollection = new ObservableCollection<string>();
            SelectedSeriesCollection = new ObservableCollection<string>();
            
            // OK runs the base DefaultOkExecute, and its can-execute test passes only while the
            // selected list holds at least one name.
            OkCommand = new DelegateCommand(DefaultOkExecute, o => SelectedSeriesCollection.Count > 0);
            CancelCommand = new DelegateCommand(Cancel_Execute);
        }

        public ICommand MoveAllAvaiableSeriesCommand
        {
            // The command is built on first read and cached in the field, so every binding shares
            // the same instance; its can-execute test fails once the available list is empty.
            get { return _moveAllAvaiableSeriesCommand ?? (_moveAllAvaiableSeriesCommand = new DelegateCommand(MoveAllAvailableSeries, o => AvaiableSeriesCollection.Count > 0)); }
        }

        public ICommand MoveSeriesFromAvaiableToSelectedSeriesCommand
        {
            get { return _moveSeriesFromAvaiableToSelectedSeriesCommand ?? (_moveSeriesFromAvaiableToSelectedSeriesCommand = new DelegateCommand(MoveToSelectedSeries, o => SelectedAvailableSeries !=null)); }
        }

        public ICommand RemoveFromSelectedSeriesCommand
        {
            get { return _removeFromSelectedSereisCommand ?? (_removeFromSelectedSereisCommand = new DelegateCommand(RemoveFromSelectedSeries, o => SelectedInputSeries != null)); }
        }
        public ICommand RemoveAllSelectedSeriesCommand
        {
            get { return _removeAllSelectedSereisCommand ?? (_removeAllSelectedSereisCommand = new DelegateCommand(RemoveAll, o => SelectedSeriesCollection.Count > 0)); }
        }

        /// <summary>
        /// The name is added before it is removed, and then the highlight is cleared. That makes
        /// the command's can-execute test fail until another item is picked.
        /// </summary>
        private void MoveToSelectedSeries(object o)
        {
            SelectedSeriesCollection.Add(SelectedAvailableSeries);
            AvaiableSeriesCollection.Remove(SelectedAvailableSeries);
            SelectedAvailableSeries = null;
        }

        private void RemoveFromSelectedSeries(object o)
        {
            AvaiableSeriesCollection.Add(SelectedInputSeries);
            SelectedSeriesCollection.Remove(SelectedInputSeries);
            SelectedInputSeries = null;
        }

        /// <summary>
        /// Drains from index 0 until empty, so the names are appended in their original order. For
        /// example, selected [A,B] and available [C] end as available [C,A,B] and selected [].
        /// </summary>
        private void RemoveAll(object o)
        {
            while (SelectedSeriesCollection.Count > 0)
            {
                AvaiableSeriesCollection.Add(SelectedSeriesCollection[0]);
                SelectedSeriesCollection.RemoveAt(0);
            }
        }

        /// <summary>
        /// The same draining loop in the other direction: available [A,B] with selected [C] ends as
        /// selected [C,A,B].
        /// </summary>
        private void MoveAllAvailableSeries(object o)
        {
            while (AvaiableSeriesCollection.Count > 0)
            {
                SelectedSeriesCollection.Add(AvaiableSeriesCollection[0]);
                AvaiableSeriesCollection.RemoveAt(0);
            }
        }

        public ObservableCollection<string> AvaiableSeriesCollection { get; set; }
        public ObservableCollection<string> SelectedSeriesCollection { get; set; }

        /// <summary>
        /// The highlighted name in the selected list. Unlike Caption, the setter raises
        /// PropertyChanged even when the value is unchanged.
        /// </summary>
        public string SelectedInputSeries
        {
            get { return _selectedInputSeries; }
            set
            {
                _selectedInputSeries = value;
                OnPropertyChanged("SelectedInputSeries");
            }
        }

        public string SelectedAvailableSeries
        {
            get { return _selectedAvaiableSeries; }
            set
            {
                _selectedAvaiableSeries = value;
                OnPropertyChanged("SelectedAvailableSeries");
            }
        }

        public string Caption
        {
            get
            {
                return _caption;
            }
            set
            {
                // Returns early when the value is equal, so an unchanged caption raises no
                // notification.
                if (Equals(value, _caption)) return;
                _caption = value;
                OnPropertyChanged("Caption");
            }
        }
        private void Cancel_Execute(object o)
        {
            DialogResult = false;
        }

        private ICommand _moveSeriesFromAvaiableToSelectedSeriesCommand;
        private ICommand _removeFromSelectedSereisCommand;
        private ICommand _removeAllSelectedSereisCommand;
        private ICommand _moveAllAvaiableSeriesCommand;

        private string _selectedInputSeries;
        private string _selectedAvaiableSeries;
        private string _caption = string.Empty;
    }
}
