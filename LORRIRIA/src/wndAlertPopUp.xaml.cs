/*
 * Pop-up window that lists alerts as AlertViewModel rows, newest first. It has commands to dismiss
 * the selected rows or ask for an edit, and it raises events that hand an Alert to listeners for
 * charting or editing. AddNewAlert may be called from any thread, and UpdateAlert finds a row by
 * its Guid. Closing is cancelled unless IsClosing is set, so the hide button and Alt+F4 only hide
 * the window.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JetBrains.Annotations;
using LORRIRIA.Chart.Alerts;
using LORRIRIA.Interfaces;
using LORRIRIA.MVVM;
using NLog;

namespace LORRIRIA
{
	/// <summary>
	/// Interaction logic for wndAlertPopUp.xaml
	/// </summary>
	public partial class wndAlertPopUp : Window, INotifyPropertyChanged
	{
		private readonly ObservableCollection<AlertViewModel> _alerts;

		public event EventHandler<EventArgs<Alert>> ShowChartEvent;
		public event EventHandler<EventArgs<Alert>> EditAlertEvent;

		public wndAlertPopUp()
		{
			DismissCommand = new DelegateCommand(DismissExecute, o => SelectedAlert != null);
			// Edit is enabled only when exactly one grid row is selected, since the event carries
			// a single alert.
			EditCommand = new DelegateCommand(EditExecute, o => (SelectedAlert != null) && (dgvAlerts.SelectedItems.OfType<AlertViewModel>().Count() == 1));
			DataContext = this;
			InitializeComponent();
			// The grid is attached to this collection later, in the Loaded handler.
			_alerts = new ObservableCollection<AlertViewModel>();
		}

		private AlertViewModel _selectedAlert;

		public AlertViewModel SelectedAlert
		{
			get { return _selectedAlert; }
			set
			{
				if(Equals(value, _selectedAlert))
					return;
				_selectedAlert = value;
				OnPropertyChanged("SelectedAlert");
			}
		}

		public ICommand DismissCommand { get; set; }
		public ICommand EditCommand { get; set; }

		private void DismissExecute(object o)
		{
			var alertViewModel = SelectedAlert;
			if((alertViewModel == null) || (alertViewModel.Alert == null))
				return;

			lock(_alerts)
			{
				// Dismiss removes every selected grid row, not just SelectedAlert, and calls
				// Cleanup on each row it removes.
				var list = dgvAlerts.SelectedItems.OfType<AlertViewModel>().ToList();
				SelectedAlert = null;
				foreach(var al in list)
				{
					_alerts.Remove(al);
					al.Cleanup();
				}
				SelectedAlert = null;
			}
		}

		private void EditExecute(object o)
		{
			var alertViewModel = SelectedAlert;
			if((alertViewModel == null) || (alertViewModel.Alert == null)) return;

			if(EditAlertEvent != null)
				EditAlertEvent(this, new EventArgs<Alert>(alertViewModel.Alert));
		}

		public bool IsClosing { get; set; }

		public void AddNewAlert(Alert alert, Guid guid)
		{
			lock(_alerts)
			{
				// Off the UI thread, the insert is queued with BeginInvoke and runs later on the
				// dispatcher. On the UI thread it runs at once. In both cases the new row goes to
				// index 0 and becomes selected.
				if(!Dispatcher.CheckAccess())
					Dispatcher.BeginInvoke(new Action(() =>
					                                  	{
					                                  		var temp = (new AlertViewModel(alert, guid));
					                                  		_alerts.Insert(0, temp);
					                                  		SelectedAlert = temp;
					                                  	}));
				else
				{
					var temp = (new AlertViewModel(alert, guid));
					_alerts.Insert(0, temp);
					SelectedAlert = temp;
				}
			}
		}

		public void UpdateAlert(Alert alert, string res, Guid guid)
		{
			// A Guid that matches no row is ignored.
			var vm = _alerts.ToList().FirstOrDefault(p => p.Guid.Equals(guid));
			if(vm == null) 
				return;

			// Passes true when res is null or empty. Otherwise the message is appended: with res
			// "timeout", the comment becomes "Comment: <old comment>", a new line, then "Message:
			// timeout".
			vm.UpdateTradingAction(string.IsNullOrEmpty(res));

			if(string.IsNullOrEmpty(res)) return;

			var sResult = string.Format("Comment: {0}{1}Message: {2}", vm.Comment, Environment.NewLine, res);
			vm.Comment = sResult;
		}

		private void WndAlertPopUp_OnLoaded(object sender, RoutedEventArgs e)
		{
			dgvAlerts.ItemsSource = _alerts;
		}

		private void WndAlertPopUp_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			DragMove();
		}

		private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
		{
			Hide();
		}

		private void ButtonMinimize_OnClick(object sender, RoutedEventArgs e)
		{
			WindowState = WindowState.Minimized;
		}

		private void MenuItem_OnClick(object sender, RoutedEventArgs e)
		{
			// Clearing all rows calls Cleanup on each row before the collection is emptied.
			lock(_alerts)
			{
				foreach(var a in _alerts.ToList())
				{
					a.Cleanup();
				}
				_alerts.Clear();
			}
		}

		private void OnRowDoubleClick_Handler(object sender, MouseButtonEventArgs e)
		{
			DataGridRow dgr = sender as DataGridRow; // item is the item of the DataGridRow (row) that was clicked on.
			if(dgr == null) return;
			var va = dgr.Item as AlertViewModel;
			if((va == null) || (ShowChartEvent == null)) return;
			ShowChartEvent(this, new EventArgs<Alert>(va.Alert));
		}

		private void WndAlertPopUp_OnClosing(object sender, CancelEventArgs e)
		{
			// The window only really closes once IsClosing has been set; other close requests are
			// cancelled.
			if(!IsClosing)
				e.Cancel = true;
		}

		private void WndAlertPopUp_OnKeyDown(object sender, KeyEventArgs e)
		{
			// Alt+F4 arrives as Key.System with SystemKey F4. Marking it handled and hiding keeps
			// the window alive.
			if(e.Key == Key.System && e.SystemKey == Key.F4)
			{
				e.Handled = true;
				Hide();
				return;
			}
		}
		
		#region PropertyChanged Implementation
		public event PropertyChangedEventHandler PropertyChanged;
		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if(handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}
}
