/*
 * Holds one scanner: its name, shared script, bar selection and one item per symbol, and runs them
 * together as a session. Toggling starts every item with the selection model. A
 * HistoryStatusChecker then watches the unpaused items' IsPrimed and clears IsLoadingHistory once
 * each has reported. Toggling again cancels the session token, which detaches the checker, and
 * stops every item. Editing works on a copy built from Model in a dialog, and the copy's values
 * come back through UpdateValues only when the dialog returns true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using static LORRIRIA.Core;
using LORRIRIA.Interfaces;
using LORRIRIA.MVVM;
using LORRIRIA.StockScanner.Models;
using LORRIRIA.StockScanner.Views;
using NLog;

namespace LORRIRIA.StockScanner.ViewModels
{
	[DebuggerDisplay("ScannerVM Name:{Name}")]
	public class ScannerVM : ViewModelBase
	{
		private ObservableCollection<ScannerItemVM> _items;
		private ICommand _editScriptCommand;
		private bool _isLoadingHistory;
		private bool _isRunning;
		private SelectionVM _selectionVm;
		private ICommand _toggleScannerItemsCommand;
		/// <summary>
		/// Exists only while running; cancelling it makes the history checker unsubscribe from the
		/// items.
		/// </summary>
		private CancellationTokenSource _sessionToken;
		/// <summary>
		/// Set per session and dropped on stop; the checker itself works through event
		/// subscriptions on the items.
		/// </summary>
		private HistoryStatusChecker _statusChecker;

		public ObservableCollection<ScannerItemVM> Items
		{
			get
			{
				return _items;
			}
			set
			{
				if (Equals(value, _items))
				{
					return;
				}
				_items = value;
				OnPropertyChanged("Items");
			}
		}
		public Guid Id { get; set; }
		private string _name;
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				if (value == _name)
				{
					return;
				}
				_name = value;
				OnPropertyChanged("Name");
			}
		}
		private string _script;
		public string Script
		{
			get
			{
				return _script;
			}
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
		public bool IsLoadingHistory
		{
			get
			{
				return _isLoadingHistory;
			}
			set
			{
				if (value.Equals(_isLoadingHistory))
				{
					return;
				}
				_isLoadingHistory = value;
				OnPropertyChanged("IsLoadingHistory");
			}
		}
		public bool IsRunning
		{
			get
			{
				return _isRunning;
			}
			set
			{
				if (value.Equals(_isRunning))
				{
					return;
				}
				_isRunning = value;
				OnPropertyChanged("IsRunning");
			}
		}
		public ICommand EditScriptCommand
		{
			get
			{
				return _editScriptCommand;
			}
			set
			{
				if (Equals(value, _editScriptCommand))
				{
					return;
				}
				_editScriptCommand = value;
				OnPropertyChanged("EditScriptCommand");
			}
		}
		public ICommand ToggleScannerItemsCommand
		{
			get
			{
				return _toggleScannerItemsCommand;
			}
			set
			{
				if (Equals(value, _toggleScannerItemsCommand))
				{
					return;
				}
				_toggleScannerItemsCommand = value;
				OnPropertyChanged("ToggleScannerItemsCommand");
			}
		}
		public SelectionVM SelectionVm
		{
			get
			{
				return _selectionVm;
			}
			set
			{
				if (Equals(value, _selectionVm))
				{
					return;
				}
				_selectionVm = value;
				OnPropertyChanged("SelectionVm");
			}
		}
		/// <summary>
		/// The getter needs SelectionVm and every item's Symbol to be non-null. The setter replaces
		/// all items. Script is assigned before the loop, so each new item gets the incoming
		/// script.
		/// </summary>
		public ScannerM Model
		{
			get
			{
				return new ScannerM
				{
					Id = Id,
					Name = Name,
					Script = Script,
					Selection = SelectionVm.Model,
					Items = Items.Select(model => new ScannerItemM
					{
						Symbol = model.Symbol.Name,
						ScriptCustom = model.CustomScript,
						IsLocked = model.UseCustomScript,
						IsPaused = model.IsPaused
					}).ToList()
				};
			}
			set
			{
				Id = value.Id;
				Name = value.Name;
				Script = value.Script;
				SelectionVm.Model = value.Selection;

				Items.Clear();
				foreach (var item in value.Items)
				{
					var scannerItemVm = new ScannerItemVM
					{
						Model = item,
						Script = Script
					};
					Items.Add(scannerItemVm);
				}
			}
		}

		public ScannerVM()
		{
			EditScriptCommand = new DelegateCommand(EditScript_Execute, EditScript_CanExecute);
			ToggleScannerItemsCommand = new DelegateCommand(ToggleScannerItems_Execute);
			SelectionVm = new SelectionVM();
			Items = new ObservableCollection<ScannerItemVM>();
		}

		/// <summary>
		/// The checker subscribes before any item starts, so an IsPrimed change raised during a
		/// start is still seen. Paused items receive the start too but only store the selection, so
		/// the checker leaves them out.
		/// </summary>
		private void ToggleScannerItems_Execute(object o)
		{
			IsRunning = !IsRunning;
			if (IsRunning)
			{
				_sessionToken = new CancellationTokenSource();
				IsLoadingHistory = true;
				_statusChecker = new HistoryStatusChecker(Items.Where(model => !model.IsPaused), _sessionToken.Token, FinishCallback);
				foreach (var scannerItem in Items)
				{
					scannerItem.StartCommand.Execute(SelectionVm.Model);
				}
			}
			else
			{
				// The token is cancelled before items stop because each stop resets IsPrimed to
				// false. A still-attached checker would count that reset as priming and could fire
				// FinishCallback.
				_sessionToken.Cancel();
				_sessionToken = null;
				_statusChecker = null;
				IsLoadingHistory = false;
				foreach (var scannerItem in Items)
				{
					scannerItem.StopCommand.Execute(null);
				}
			}
		}

		private void FinishCallback()
		{
			IsLoadingHistory = false;
		}
		/// <summary>
		/// Kept items also receive the general script, not just new ones.
		/// </summary>
		private void UpdateItems(IEnumerable<Symbol> symbols, string generalScript)
		{
			UpdateSymbolsList(symbols);
			foreach (var item in Items)
			{
				item.Script = generalScript;
			}
		}

		/// <summary>
		/// Rebuilds Items in the order of symbols. Existing item objects whose Symbol equals (==) a
		/// given symbol are reused, so their custom script, lock and pause settings survive; new
		/// symbols get a fresh item with this scanner's Script. A null list leaves Items alone. Two
		/// existing items with the same symbol make SingleOrDefault throw.
		/// </summary>
		public void UpdateSymbolsList(IEnumerable<Symbol> symbols)
		{
			if (symbols == null)
			{
				return;
			}
			var list = Items.ToList();
			Items.Clear();
			foreach (var symbol in symbols)
			{
				var symbol1 = symbol;
				var itemM = list.SingleOrDefault(model => model.Symbol == symbol1);
				if (itemM == null)
				{
					var item = new ScannerItemM() { Symbol = symbol.Name };
					Items.Add(new ScannerItemVM{Model = item,Script = Script});
				}
				else
				{
					Items.Add(itemM);
				}
			}
		}

		/// <summary>
		/// The dialog edits a separate ScannerVM built from Model, so nothing here changes unless
		/// it is accepted; nothing happens while running.
		/// </summary>
		private void EditScript_Execute(object o)
		{
			if (IsRunning)
			{
				return;
			}
			var window = new ScannerPropertiesV();
			var context = (ScannerPropertiesVM) window.DataContext;
			context.ScannerVm = new ScannerVM{Model = Model};
			window.Owner = GlobalCore.MainWindow;
			window.ShowDialog();
			if (window.DialogResult != true)
			{
				return;
			}
			UpdateValues(context.ScannerVm);
		}

		private bool EditScript_CanExecute(object o)
		{
			return !IsRunning;
		}

		/// <summary>
		/// SelectionVm is taken as the same object, not copied. Items are rebuilt from vm's symbols
		/// but matched against this scanner's items, so kept items keep this scanner's custom
		/// settings.
		/// </summary>
		public void UpdateValues(ScannerVM vm)
		{
			Name = vm.Name;
			Script = vm.Script;
			SelectionVm = vm.SelectionVm;
			UpdateItems(vm.Items.Select(model => model.Symbol), vm.Script);
		}

		/// <summary>
		/// Tracks items not yet primed and calls back once when the set empties, or at once if it
		/// starts empty.
		/// </summary>
		private class HistoryStatusChecker
		{
			private readonly Action _finishCallback;
			private readonly HashSet<ScannerItemVM> _workingList;

			public HistoryStatusChecker(IEnumerable<ScannerItemVM> items, CancellationToken cancellationToken, Action finishCallback)
			{
				_finishCallback = finishCallback;
				// Cancelling the session detaches all remaining handlers through CancelCallback.
				cancellationToken.Register(CancelCallback);
				_workingList = new HashSet<ScannerItemVM>(items);
				if (_workingList.Count == 0)
				{
					_finishCallback();
					return;
				}
				foreach (var item in _workingList)
				{
					item.PropertyChanged += VmOnPropertyChanged;
				}
			}

			/// <summary>
			/// Any IsPrimed change counts, whatever its value.
			/// </summary>
			private void VmOnPropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				if (e.PropertyName != "IsPrimed")
				{
					return;
				}
				var item = sender as ScannerItemVM;
				if (item == null)
				{
					return;
				}
				var flag = false;
				// Removal and the empty check share one lock, so only the call that removes the
				// last item sees the count reach zero and calls back.
				lock (_workingList)
				{
					if (!_workingList.Remove(item))
					{
						return;
					}
					if (_workingList.Count == 0)
					{
						flag = true;
					}
				}
				item.PropertyChanged -= VmOnPropertyChanged;
				if (flag)
				{
					_finishCallback();
				}
			}

			/// <summary>
			/// Copies and clears under the lock, then unsubscribes outside it. Late IsPrimed events
			/// then find nothing to remove, so the finish callback cannot fire after a cancel.
			/// </summary>
			private void CancelCallback()
			{
				var list = new List<ScannerItemVM>();
				lock (_workingList)
				{
					list.AddRange(_workingList);
					_workingList.Clear();
				}
				foreach (var item in list)
				{
					item.PropertyChanged -= VmOnPropertyChanged;
				}
			}
		}
	}
}
