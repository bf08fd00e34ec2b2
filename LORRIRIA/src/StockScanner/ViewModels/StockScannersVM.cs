/*
 * Drives the scanner manager window. The saved scanners are the shared ScannerSettingsManager's
 * collection, assigned to Scanners when LoadedCommand runs. The user edits one CurrentScanner at a
 * time. New builds a fresh model, and Load deep-clones the selected saved model, so the saved
 * entry stays as it was until Save hands the edited model to the manager. Before a scanner is
 * replaced, and when the window closes, the current model is compared with the saved one that has
 * the same Id, and the user chooses Save, No or Cancel. Chart and Settings act on a Symbol or a
 * ScannerItemVM passed as the command parameter.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using System.Windows.Input;
using LORRIRIA.Chart;
using LORRIRIA.Interfaces;
using LORRIRIA.MVVM;
using LORRIRIA.StockScanner.Models;
using LORRIRIA.StockScanner.Views;
using LORRIRIA.Views;
using LORRIRIA.Indicators;
using LORRIRIA.SettingsManagers;

namespace LORRIRIA.StockScanner.ViewModels
{
    public class StockScannersVM : ViewModelBase, IViewActionsConsumer
    {
        /// <summary>
        /// These bar and interval defaults are used both for a new scanner's selection and for
        /// charts opened from results.
        /// </summary>
        private const int DefaultBarsAmount = 500;
        private const int DefaultInterval = 1;
        private const EPeriodicity DefaultPeriodicity = EPeriodicity.Minute;

        private ICommand _saveCommand;
        private ICommand _deleteCommand;
        private ICommand _loadedCommand;
        private ICommand _toggleScannerCommand;
        private ICommand _newCommand;
        private ScannerVM _currentScanner;
        private ICommand _chartCommand;
        private ICommand _settingsCommand;
        /// <summary>
        /// The manager owns the persisted list, and all saves and removals go through it.
        /// </summary>
        private readonly ScannerSettingsManager _manager;
        private ICommand _loadCommand;

        #region Properties

        /// <summary>
        /// Null until LoadedCommand runs, so the view must load before a scanner is created or
        /// loaded; the unsaved-change checks query it whenever CurrentScanner is set.
        /// </summary>
        private ReadOnlyObservableCollection<ScannerM> _scanners;
        public ReadOnlyObservableCollection<ScannerM> Scanners
        {
            get { return _scanners; }
            set
            {
                if (Equals(value, _scanners)) return;
                _scanners = value;
                OnPropertyChanged("Scanners");
            }
        }

        public ScannerVM CurrentScanner
        {
            get { return _currentScanner; }
            set
            {
                if (Equals(value, _currentScanner)) return;
                _currentScanner = value;
                OnPropertyChanged("CurrentScanner");
            }
        }

        private ScannerM _selectedScannerPrototype;
        /// <summary>
        /// The saved scanner picked in the list. Load and Delete are enabled only while it is
        /// non-null, and both clear it when they finish.
        /// </summary>
        public ScannerM SelectedScannerPrototype
        {
            get { return _selectedScannerPrototype; }
            set
            {
                if (Equals(value, _selectedScannerPrototype)) return;
                _selectedScannerPrototype = value;
                OnPropertyChanged("SelectedScannerPrototype");
            }
        }

        public ICommand SaveCommand
        {
            get { return _saveCommand; }
            set
            {
                if (Equals(value, _saveCommand)) return;
                _saveCommand = value;
                OnPropertyChanged("SaveCommand");
            }
        }

        public ICommand DeleteCommand
        {
            get { return _deleteCommand; }
            set
            {
                if (Equals(value, _deleteCommand)) return;
                _deleteCommand = value;
                OnPropertyChanged("DeleteCommand");
            }
        }

        public ICommand LoadedCommand
        {
            get { return _loadedCommand; }
            set
            {
                if (Equals(value, _loadedCommand)) return;
                _loadedCommand = value;
                OnPropertyChanged("LoadedCommand");
            }
        }

        public ICommand NewCommand
        {
            get { return _newCommand; }
            set
            {
                if (Equals(value, _newCommand)) return;
                _newCommand = value;
                OnPropertyChanged("NewCommand");
            }
        }

        public ICommand ToggleScannerCommand
        {
            get { return _toggleScannerCommand; }
            set
            {
                if (Equals(value, _toggleScannerCommand)) return;
                _toggleScannerCommand = value;
                OnPropertyChanged("ToggleScannerCommand");
            }
        }

        public ICommand ChartCommand
        {
            get { return _chartCommand; }
            set
            {
                if (Equals(value, _chartCommand)) return;
                _chartCommand = value;
                OnPropertyChanged("ChartCommand");
            }
        }

        public ICommand SettingsCommand
        {
            get { return _settingsCommand; }
            set
            {
                if (Equals(value, _settingsCommand)) return;
                _settingsCommand = value;
                OnPropertyChanged("SettingsCommand");
            }
        }

        public ICommand LoadCommand
        {
            get { return _loadCommand; }
            set
            {
                if (Equals(value, _loadCommand)) return;
                _loadCommand = value;
                OnPropertyChanged("LoadCommand");
            }
        }
        #endregion

        public StockScannersVM()
        {
            _manager = Core.GlobalCore.ScannerSettingsManager;
            // Save is enabled only when there is a current scanner with a non-blank name.
            SaveCommand = new DelegateCommand(Save_Execute, Save_CanExecute);
            DeleteCommand = new DelegateCommand(Delete_Execute, o => SelectedScannerPrototype != null);
            LoadedCommand = new DelegateCommand(Loaded_Callback);
            NewCommand = new DelegateCommand(New_Execute);
            LoadCommand = new DelegateCommand(Load_Execute, o => SelectedScannerPrototype != null);
            ToggleScannerCommand = new DelegateCommand(ToggleScanner_Execute, ToggleScanner_CanExecute);
            ChartCommand = new DelegateCommand(ShowChart_Execute);
            SettingsCommand = new DelegateCommand(Settings_Execute);
        }

        private void Load_Execute(object o)
        {
            if (SelectedScannerPrototype == null)
            {
                MessageBox.Show("Please select scanner to load", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // If the user cancels the save prompt, the current edits are kept and nothing is
            // loaded.
            if (!TrySaveCurrentScanner())
            {
                return;
            }

            // The deep clone gives an independent copy to edit, so the saved entry in Scanners is
            // not changed before Save.
            CurrentScanner = new ScannerVM
            {
                Model = SelectedScannerPrototype.DeepCloneBySerialization()
            };

            SelectedScannerPrototype = null;
        }

        private void ShowChart_Execute(object o)
        {
            // The parameter must be a Symbol; any other type throws InvalidCastException.
            var symbol = (Symbol) o;

            // The chart opens with 500 bars at interval 1 with daily periodicity, titled, for
            // example, "ABC - 1 - Day".
            var chartSelection = new ChartSelection
            {
                Symbol = symbol.Name,
                BarsAmount = DefaultBarsAmount,
                Interval = DefaultInterval,
                Periodicity = EPeriodicity.Day
            };

            var chartControl = new ucChart(Core.GlobalCore, chartSelection, null);
            Core.GlobalCore.MainWindow.AddChart(chartControl, String.Format("{0} - {1} - {2}", chartSelection.Symbol, chartSelection.Interval, chartSelection.Periodicity));
        }

        private void Settings_Execute(object o)
        {
            var scanner = (ScannerItemVM) o;

            var window = new ScannerItemPropertiesV();
            var vm = (ScannerItemPropertiesVM) window.DataContext;

            // The dialog edits its own Script value; the scanner changes only after OK, and only
            // if the script differs.
            vm.Script = scanner.CustomScript;

            if (window.ShowDialog() != true)
            {
                return;
            }

            if (Equals(scanner.CustomScript, vm.Script))
            {
                return;
            }

            // Pausing while the script is swapped, then restoring the old state: a running scanner
            // (paused false) is paused, gets the new script, then resumes through Execute(false);
            // a scanner that was already paused stays paused.
            var paused = scanner.IsPaused;

            scanner.PauseCommand.Execute(true);
            scanner.CustomScript = vm.Script;
            scanner.PauseCommand.Execute(paused);
        }

        /// <summary>
        /// Returns true when the current scanner may be replaced or closed: there is none, it is
        /// unchanged, the user chose No, or it was saved. Returns false only on Cancel. Choosing
        /// Yes with a blank name shows a warning and asks again.
        /// </summary>
        private bool TrySaveCurrentScanner()
        {
            if (CurrentScanner == null)
            {
                return true;
            }

            // SingleOrDefault gives null for a scanner that was never saved, so a new scanner
            // always prompts. It throws if two saved entries share the Id.
            var savedScanner = Scanners.SingleOrDefault(m => m.Id == CurrentScanner.Id);

            if (Equals(CurrentScanner.Model, savedScanner))
            {
                return true;
            }

            do
            {
                var result = MessageBox.Show(String.Format("Save '{0}'", CurrentScanner.Name), "Question", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                if (result == MessageBoxResult.Cancel)
                {
                    return false;
                }

                if (result == MessageBoxResult.No)
                {
                    return true;
                }
            }
            while (!SaveCurrentScanner());

            return true;
        }

        private void New_Execute(object o)
        {
            if (!TrySaveCurrentScanner())
            {
                return;
            }

            // A new Guid makes the model's Id match no saved scanner, so the unsaved-change checks
            // treat it as unsaved until Save.
            var model = new ScannerM
            {
                Id = Guid.NewGuid(),
                Name = GlobalHelper.GenerateSequentialName("New Scanner", _manager.Scanners.Select(m => m.Name).ToList(), " "),
                Selection = new SelectionM
                {
                    Periodicity = EPeriodicity.Minute,
                    Interval = DefaultInterval,
                    BarsAmount = DefaultBarsAmount,
                }
            };

            var vm = new ScannerVM
            {
                Model = model,
            };

            CurrentScanner = vm;
        }

        private void ToggleScanner_Execute(object o)
        {
            // This assumes CurrentScanner is non-null, which ToggleScanner_CanExecute guarantees
            // when the command is invoked through a binding.
            CurrentScanner.ToggleScannerItemsCommand.Execute(null);
        }

        private bool ToggleScanner_CanExecute(object o)
        {
            return CurrentScanner != null && CurrentScanner.Items.Count > 0;
        }

        private void Loaded_Callback(object o)
        {
            // The manager's collection itself is assigned, so later adds and removes by the
            // manager appear without assigning again.
            Scanners = _manager.Scanners;
        }

        private void Save_Execute(object o)
        {
            SaveCurrentScanner();
        }

        /// <summary>
        /// Returns false on a blank name so that the prompt loops ask again. Callers must make sure
        /// CurrentScanner is non-null.
        /// </summary>
        private bool SaveCurrentScanner()
        {
            if (string.IsNullOrWhiteSpace(CurrentScanner.Name))
            {
                MessageBox.Show("Scanner name cannot be empty", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            _manager.AddOrUpdateScanner(CurrentScanner.Model);

            return true;
        }

        private bool Save_CanExecute(object o)
        {
            if (CurrentScanner == null)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(CurrentScanner.Name))
            {
                return false;
            }

            return true;
        }

        private void Delete_Execute(object o)
        {
            // Any result other than OK leaves the saved list unchanged.
            if (MessageBox.Show(
                String.Format("Do you really want to delete '{0}'", SelectedScannerPrototype.Name),
                    "Question", MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
            {
                return;
            }

            // The selection is cleared after removal, which disables Load and Delete until another
            // scanner is picked.
            _manager.RemoveScanner(SelectedScannerPrototype);
            SelectedScannerPrototype = null;
        }

        #region Implementation of IViewActionsConsumer

        public void LoadState(object state)
        {
        }

        /// <summary>
        /// No window state is persisted, so LoadState has nothing to restore.
        /// </summary>
        public object SaveState()
        {
            return null;
        }

        /// <summary>
        /// Uses the same compare-and-prompt loop as TrySaveCurrentScanner with different wording.
        /// Returning false on Cancel keeps the window open.
        /// </summary>
        public bool OnClosing()
        {
            if (CurrentScanner == null)
            {
                return true;
            }

            var savedScanner = Scanners.SingleOrDefault(m => m.Id == CurrentScanner.Id);

            if (Equals(savedScanner, CurrentScanner.Model))
            {
                // checked unchanged
                return true;
            }

            do
            {
                var result = MessageBox.Show(String.Format("Scanner '{0}' was changed. Save changes?", CurrentScanner.Name), 
                    "Question", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                if (result == MessageBoxResult.Cancel)
                {
                    return false;
                }

                if (result == MessageBoxResult.No)
                {
                    return true;
                }

            }
            while (!SaveCurrentScanner());

            return true;
        }

        public void OnParentDragging(bool isDragging)
        {
        }

        #endregion
    }
}
