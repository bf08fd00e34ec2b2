/*
 * Dialog view model that edits a ScannerVM. The symbol command opens a selection window seeded
 * with the scanner's current symbols and pushes the confirmed choice back, and Ok accepts only
 * when a script and at least one symbol are set.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using LORRIRIA.MVVM;

namespace LORRIRIA.StockScanner.ViewModels
{
	public class ScannerPropertiesVM : DialogViewModel
	{
		private ICommand _showScriptGuideCommand;
		private ICommand _setSymbolCommand;
		private ScannerVM _scannerVm;

		public ICommand ShowScriptGuideCommand
		{
			get { return _showScriptGuideCommand; }
			set
			{
				if (Equals(value, _showScriptGuideCommand)) return;
				_showScriptGuideCommand = value;
				OnPropertyChanged("ShowScriptGuideCommand");
			}
		}

		public ICommand SetSymbolCommand
		{
			get { return _setSymbolCommand; }
			set
			{
				if (Equals(value, _setSymbolCommand)) return;
				_setSymbolCommand = value;
				OnPropertyChanged("SetSymbolCommand");
			}
		}
		
		public ScannerVM ScannerVm
		{
			get { return _scannerVm; }
			set
			{
				if (Equals(value, _scannerVm)) return;
				_scannerVm = value;
				OnPropertyChanged("ScannerVm");
			}
		}

		public ScannerPropertiesVM()
		{
			OkCommand = new DelegateCommand(Ok_Execute);
			CancelCommand = new DelegateCommand(Cancel_Execute);
			SetSymbolCommand = new DelegateCommand(SetSymbol_Execute);
		}

		private void SetSymbol_Execute(object o)
		{
			var wnd = new LORRIRIA.Windows.wndSelectSymbols();
			var selectSymbolsVm = ((LORRIRIA.MVVM.SelectSymbolsViewModel)wnd.DataContext);
			wnd.Owner = (Window)Core.GlobalCore.MainWindow;

			// Pre-selects the symbols already in the scanner, so the window starts from the
			// current list instead of an empty one.
			foreach (var sym in ScannerVm.Items.Select(model => model.Symbol))
			{
				selectSymbolsVm.SelectedSymbolsCollection.Add(sym);
			}

			var res = wnd.ShowDialog();
			// ShowDialog returns a nullable bool; both null and false leave the scanner's symbols
			// unchanged.
			if (res != true)
				return;

			ScannerVm.UpdateSymbolsList(selectSymbolsVm.SelectedSymbolsCollection);
		}

		private void Ok_Execute(object o)
		{
			if (string.IsNullOrEmpty(ScannerVm.Script))
			{
				MessageBox.Show("Script is not set", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}
			// Checked after the script, so when both are missing only the script warning appears.
			if (ScannerVm.Items.Count == 0)
			{
				MessageBox.Show("There are no selected symbols", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}

			// Each warning above returns without setting DialogResult, so this is the only
			// accepting path.
			DialogResult = true;
		}

		private void Cancel_Execute(object o)
		{
			DialogResult = false;
		}
	}
}
