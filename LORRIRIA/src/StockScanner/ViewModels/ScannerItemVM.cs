/*
 * Scans one symbol with a script. Starting creates a new script engine and cancellation token,
 * then asks the bar builder for bars for the symbol, using the session's periodicity, bar count
 * and interval. On each bars update the item is marked primed, the bars become data records, and a
 * queued task runs the chosen script and turns its result into Status and AlertDate. The start,
 * stop, pause and lock commands share _isStarted, IsPaused and UseCustomScript to decide whether
 * to start, stop or restart. Stopping cancels the token so queued tasks return early, then clears
 * the shown values.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using static LORRIRIA.Core;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.Interfaces;
using LORRIRIA.MVVM;
using LORRIRIA.StockScanner.Models;
using LORRIRIA.TradeScript;

namespace LORRIRIA.StockScanner.ViewModels
{
	public class ScannerItemVM : ViewModelBase
	{
		private DateTime _tradeDate;
		private decimal _last;
		private double _volumePart;
		private DateTime _alertDate;
		private Script _scriptEngine;
		private string _status;
		private bool _isRunning;
		private readonly BarBuilder _builder;
		/// <summary>
		/// Non-null only between Start and Stop; the update task checks it, so work queued after a
		/// stop does nothing.
		/// </summary>
		private CancellationTokenSource _tokenSource;
		private bool _isPrimed;
		private Symbol _symbol;
		private string _script;
		private bool _useCustomScript;
		private bool _isPaused;
		private string _customScript;
		private ICommand _lockCommand;
		private ICommand _pauseCommand;
		/// <summary>
		/// Every bars update hands its script work to this runner through Run.
		/// </summary>
		private readonly ContinuousTaskRunner _taskRunner = new ContinuousTaskRunner();
		/// <summary>
		/// Selection kept from the session start so pause and lock toggles can restart with the
		/// same periodicity, bar count and interval.
		/// </summary>
		private SelectionM _sessionSelection;
		private ICommand _startCommand;
		private ICommand _stopCommand;
		/// <summary>
		/// Whether the scanner session has started this item, separate from whether bars are
		/// flowing: a started but paused item has this true and no token.
		/// </summary>
		private bool _isStarted;

		public DateTime TradeDate
		{
			get
			{
				return _tradeDate;
			}
			set
			{
				if (value.Equals(_tradeDate))
				{
					return;
				}
				_tradeDate = value;
				OnPropertyChanged("TradeDate");
			}
		}
		public Symbol Symbol
		{
			get
			{
				return _symbol;
			}
			set
			{
				if (value == _symbol)
				{
					return;
				}
				_symbol = value;
				OnPropertyChanged("Symbol");
			}
		}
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
		public string CustomScript
		{
			get
			{
				return _customScript;
			}
			set
			{
				if (value == _customScript)
				{
					return;
				}
				_customScript = value;
				OnPropertyChanged("CustomScript");
			}
		}
		public decimal Last
		{
			get
			{
				return _last;
			}
			set
			{
				if (value == _last)
				{
					return;
				}
				_last = value;
				OnPropertyChanged("Last");
			}
		}
		public double VolumePart
		{
			get
			{
				return _volumePart;
			}
			set
			{
				if (value.Equals(_volumePart))
				{
					return;
				}
				_volumePart = value;
				OnPropertyChanged("VolumePart");
			}
		}
		public DateTime AlertDate
		{
			get
			{
				return _alertDate;
			}
			set
			{
				if (value.Equals(_alertDate))
				{
					return;
				}
				_alertDate = value;
				OnPropertyChanged("AlertDate");
			}
		}
		/// <summary>
		/// When true the update task runs CustomScript instead of the shared Script; it changes
		/// only through LockCommand or the Model setter.
		/// </summary>
		public bool UseCustomScript
		{
			get
			{
				return _useCustomScript;
			}
			private set
			{
				if (value.Equals(_useCustomScript))
				{
					return;
				}
				_useCustomScript = value;
				OnPropertyChanged("UseCustomScript");
			}
		}
		public bool IsPaused
		{
			get
			{
				return _isPaused;
			}
			private set
			{
				if (value.Equals(_isPaused))
				{
					return;
				}
				_isPaused = value;
				OnPropertyChanged("IsPaused");
			}
		}
		public ICommand LockCommand
		{
			get
			{
				return _lockCommand;
			}
			set
			{
				if (Equals(value, _lockCommand))
				{
					return;
				}
				_lockCommand = value;
				OnPropertyChanged("LockCommand");
			}
		}
		public ICommand PauseCommand
		{
			get
			{
				return _pauseCommand;
			}
			set
			{
				if (Equals(value, _pauseCommand))
				{
					return;
				}
				_pauseCommand = value;
				OnPropertyChanged("PauseCommand");
			}
		}
		public string Status
		{
			get
			{
				return _status;
			}
			set
			{
				if (value == _status)
				{
					return;
				}
				_status = value;
				OnPropertyChanged("Status");
			}
		}
		public bool IsPrimed
		{
			get
			{
				return _isPrimed;
			}
			set
			{
				if (value.Equals(_isPrimed))
				{
					return;
				}
				_isPrimed = value;
				OnPropertyChanged("IsPrimed");
			}
		}
		/// <summary>
		/// The getter builds a fresh snapshot of the persisted fields. The setter looks up the
		/// Symbol by the stored name and is the only outside way to set the private UseCustomScript
		/// and IsPaused.
		/// </summary>
		public ScannerItemM Model
		{
			get
			{
				return new ScannerItemM
				{
					Symbol = Symbol.Name,
					ScriptCustom = CustomScript,
					IsLocked = UseCustomScript,
					IsPaused = IsPaused
				};
			}
			set
			{
				Symbol = GlobalCore.DataManager.ResolveSymbolByName(value.Symbol);
				CustomScript = value.ScriptCustom;
				UseCustomScript = value.IsLocked;
				IsPaused = value.IsPaused;
			}
		}
		public ICommand StartCommand
		{
			get { return _startCommand; }
			private set
			{
				if (Equals(value, _startCommand))
				{
					return;
				}
				_startCommand = value;
				OnPropertyChanged("StartCommand");
			}
		}
		public ICommand StopCommand
		{
			get { return _stopCommand; }
			private set
			{
				if (Equals(value, _stopCommand))
				{
					return;
				}
				_stopCommand = value;
				OnPropertyChanged("StopCommand");
			}
		}

		public ScannerItemVM()
		{
			_builder = new BarBuilder();
			_builder.BarsUpdate += BuilderOnBarsUpdate;
			// Start can run only while not started and Stop only while started.
			StartCommand = new DelegateCommand(Start_Execute, o => !_isStarted);
			StopCommand = new DelegateCommand(Stop_Execute, o => _isStarted);
			LockCommand = new DelegateCommand(UseCustomScript_Execute);
			PauseCommand = new DelegateCommand(Pause_Execute);
		}

		/// <summary>
		/// Expects the session's SelectionM as the parameter. The item is marked started before the
		/// check; a paused item keeps the selection but stays idle until it is unpaused.
		/// </summary>
		private void Start_Execute(object o)
		{
			_isStarted = true;
			var mSelection = o as SelectionM;
			if (mSelection == null)
			{
				throw new InvalidOperationException("SelectionModel is required in order to start scanner");
			}
			_sessionSelection = mSelection;
			if (!IsPaused)
			{
				Start();
			}
		}

		private void Stop_Execute(object o)
		{
			_isStarted = false;
			_isRunning = false;
			Stop();
		}

		/// <summary>
		/// The parameter must be a boxed bool; null throws NullReferenceException and other types
		/// throw InvalidCastException. A repeated value is ignored. When the item is not started,
		/// only the flag changes, and the next start respects it.
		/// </summary>
		private void Pause_Execute(object o)
		{
			var flag = (bool) o;
			if (IsPaused == flag)
			{
				return;
			}
			IsPaused = flag;
			if (!_isStarted)
			{
				return;
			}
			if (IsPaused)
			{
				Stop();
			}
			else
			{
				Start();
			}
		}

		/// <summary>
		/// Switching scripts while started stops and restarts so the other script gets a fresh
		/// engine and bar stream; a paused item only records the flag.
		/// </summary>
		private void UseCustomScript_Execute(object o)
		{
			var flag = (bool) o;
			if (UseCustomScript == flag)
			{
				return;
			}
			UseCustomScript = flag;
			if (!_isStarted)
			{
				return;
			}
			Stop();
			if (!IsPaused)
			{
				Start();
			}
		}

		/// <summary>
		/// A new Script instance on each start means no engine state carries over from an earlier
		/// run; Symbol and _sessionSelection must be set first.
		/// </summary>
		private void Start()
		{
			Status = "Priming...";
			_isRunning = true;
			_scriptEngine = new Script();
			_tokenSource = new CancellationTokenSource();
			_builder.Start(new ChartSelection
			{
				Symbol = Symbol.Name,
				Periodicity = _sessionSelection.Periodicity,
				BarsAmount = _sessionSelection.BarsAmount,
				Interval = _sessionSelection.Interval
			}, _tokenSource.Token);
		}

		/// <summary>
		/// Cancelling and dropping the token makes any pending update task return at its first
		/// check.
		/// </summary>
		private void Stop()
		{
			_isRunning = false;
			if (_tokenSource != null)
			{
				_tokenSource.Cancel();
				_tokenSource = null;
			}
			ResetValues();
		}

		private void ResetValues()
		{
			// MinValue dates and a zero price stand for "no data yet" until the next update.
			Status = string.Empty;
			AlertDate = DateTime.MinValue;
			TradeDate = DateTime.MinValue;
			Last = 0m;
			IsPrimed = false;
		}

		/// <summary>
		/// Records are built here, outside the task, so each queued task holds the list from its
		/// own update. IsPrimed turns true on the first update, which the scanner's history checker
		/// waits for.
		/// </summary>
		private void BuilderOnBarsUpdate(object sender, BarUpdateEventArgs args)
		{
			var records = args.Bars.Select(AutoTradingAlert.BarData2DataRecord).ToList();
			IsPrimed = true;
			_taskRunner.Run(() =>
			{
				if (_tokenSource == null || _tokenSource.IsCancellationRequested)
				{
					return;
				}
				// Set before the script runs so an alert stamps AlertDate with this update's quote
				// date.
				TradeDate = args.LastQuoteDate;

				// Decimal cannot hold NaN, and casting it would throw OverflowException, so a
				// missing last price shows as 0.
				if (double.IsNaN(args.Last))
				{
					Last = 0;
				}
				else
				{
					Last = (decimal)args.Last;
				}

				string result;
				// Read when the task runs, so a lock toggle between updates changes the script for
				// the next run.
				var script = UseCustomScript ? CustomScript : Script;

				// A null or blank script sets a message and never reaches the engine.
				if (string.IsNullOrWhiteSpace(script))
				{
					Status = "Script is not set";
					return;
				}
				try
				{
					// Each run gets its own record list, so a later bar update never changes the
					// list a running script reads.
					_scriptEngine.m_records = records;
					result = _scriptEngine.RunScript(script, false);
				}
				catch (Exception ex)
				{
					// Script exceptions end up in Status rather than propagating; AlertDate is
					// left as it was.
					Status = "Internal Script Error: " + ex.Message;
					return;
				}

				// "ALERT" records an alert at TradeDate. Any other non-empty result, including the
				// not-enough-data message, is shown as is, and an empty result clears Status to
				// null.
				if (result.Equals("ALERT"))
				{
					Status = "Alert";
					AlertDate = TradeDate;
				}
				else if (result.Equals("Error: Not enough data available to run script"))
				{
					Status = result;
				}
				else if (!string.IsNullOrEmpty(result))
				{
					Status = result;
				}
				else
				{
					Status = null;
				}
			});
		}
	}
}
