/*
 * Dialog view model holding one editable script string; Script notifies only on real changes, and
 * Ok and Cancel use the base defaults.
 */
using System.Windows;
using LORRIRIA.MVVM;

namespace LORRIRIA.StockScanner.ViewModels
{
	public class ScannerItemPropertiesVM : DialogViewModel
	{ 
		private string _script;

		public string Script
		{
			get { return _script; }
			set
			{
				if (value == _script)
				{
					return;
				}
				_script = value;
				OnPropertyChanged("Script");
			}
		}

		public ScannerItemPropertiesVM()
		{
			OkCommand = new DelegateCommand(DefaultOkExecute);
			CancelCommand = new DelegateCommand(DefaultCancelExecute);
		}
	}
}
