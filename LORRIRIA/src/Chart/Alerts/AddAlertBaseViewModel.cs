/*
 * Backs a dialog that creates a new alert or edits an existing one. The constructor fills in
 * defaults: active accounts, the user's and verified emails, sounds from the Alerts folder, and a
 * unique name. It then either copies in the edited alert's values, calling the derived
 * SetAlertsValues, or restores the settings last saved to disk. Changing SelectedCondition
 * recalculates which input groups are visible. Validate gates the OK and Save-and-Run commands,
 * and both commands run ProcessOk, which builds the alert through the derived CreateAlert, fills
 * the shared fields, saves the common settings and closes the dialog.
 */
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.Chart.SoundManager;
using LORRIRIA.Helper;
using LORRIRIA.Interfaces;
using LORRIRIA.MVVM;
using System.IO;
using System.Runtime.InteropServices;
using EmailItemViewModel = LORRIRIA.EconomicCalendar.Presentation.ViewModel.EmailSelectableVM;

namespace LORRIRIA.Chart.Alerts
{
	/// <summary>
	/// Derived classes supply the condition-specific inputs through CreateAlert, which ProcessOk
	/// calls, and SetAlertsValues, which the constructor calls when editing. They can also tighten
	/// Validate.
	/// </summary>
	public abstract class AddAlertBaseViewModel : DialogViewModel
	{
		private static Logger _logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Names that a new or renamed alert may not take. The set is stored as passed, not copied,
		/// so removing the edited alert's name in the constructor also changes the caller's set.
		/// </summary>
		private readonly HashSet<string> _reservedAlertNames;

		private string _selectedSymbol;
		private Condition _selectedCondition;
		private DateTime _selectedDateUtc;
		private bool _useEmail;
		private double? _selectedPrice;
		private string _selectedName;
		private string _comment;
		private bool _useSound;
		private ObservableCollection<string> _soundSource;
		private string _selectedSound;
        private Visibility _priceVisibility;
        private bool _accountsEnabled;
		private Visibility _barsExpiryVisibility;
		private int? _selectedBarsExpiry;
		private double? _selectedPricePercent;
		private Visibility _pricePercentVisibility;
		private double? _selectedPriceDelta;
		private Visibility _priceValueVisibility;
		private Frequency? _selectedFrequency;
		private ObservableCollection<Frequency> _supportedFrequencies;
		private ICollectionView _symbols;
		private string _title;
		private ICommand _playSoundCommand;
		private SoundSet _soundSet;
		/// <summary>
		/// True only when the constructor was given an alert to edit.
		/// </summary>
		protected readonly bool IsModification;
		private Visibility _dateVisibility;
		private Visibility _tunnelVisibility;
        private double? _selectedUpperBound;
        private double? _selectedLowerBound;
        private DateTime? _selectedExpiryDateUtc;
        private bool _hasExpiryDate;
        private ICommand _addEmailCommand;
        private Trigger _selectedTrigger;
        private TradingActionBase _tradingAction;
		private IList _defSelectedAccounts;

		/// <summary>
		/// Names used by OnPropertyChanged to detect a condition change. They are read from the
		/// property expressions, so they match the names passed to OnPropertyChanged.
		/// </summary>
		public static string SelectedNamePropertyName = StaticReflection.GetMemberName<AddPriceAlertViewModel>(o => o.SelectedName);
		public static string SelectedPricePropertyName = StaticReflection.GetMemberName<AddPriceAlertViewModel>(o => o.SelectedPrice);
		public static string SelectedDatePropertyName = StaticReflection.GetMemberName<AddPriceAlertViewModel>(o => o.SelectedDateUtc);
		public static string SelectedUpperBoundPropertyName = StaticReflection.GetMemberName<AddPriceAlertViewModel>(o => o.SelectedUpperBound);
		public static string SelectedSymbolPropertyName = StaticReflection.GetMemberName<AddPriceAlertViewModel>(o => o.SelectedSymbol);
		public static string SelectedLowerBoundPropertyName = StaticReflection.GetMemberName<AddPriceAlertViewModel>(o => o.SelectedLowerBound);
		public static string SelectedPricePercentPropertyName = StaticReflection.GetMemberName<AddPriceAlertViewModel>(o => o.SelectedPricePercent);
		public static string SelectedBarsExpiryPropertyName = StaticReflection.GetMemberName<AddPriceAlertViewModel>(o => o.SelectedBarsExpiry);
		public static string SelectedConditionPropertyName = StaticReflection.GetMemberName<AddPriceAlertViewModel>(o => o.SelectedCondition);

		/// <summary>
		/// A condition in this set shows the single price input; see InvalidateVisibilityState.
		/// </summary>
		public static HashSet<Condition> PriceConditions = new HashSet<Condition>
		{
			Condition.Crossing,
			Condition.CrossingUp,
			Condition.CrossingDown,
			Condition.More,
			Condition.MoreEqual,
			Condition.Less,
			Condition.LessEqual,
			Condition.Equal,
		};

		/// <summary>
		/// A condition in this set shows the upper and lower bound inputs.
		/// </summary>
		public static HashSet<Condition> TunnelsConditions = new HashSet<Condition>
		{
			Condition.EnteringChannel,
			Condition.ExitingChannel,
			Condition.InsideChannel,
			Condition.OutsideChannel,
		};

		/// <summary>
		/// A condition in this set shows the bars-expiry input. The set is the union of the two
		/// sets below, which decide between the absolute delta input and the percent input.
		/// </summary>
		public static HashSet<Condition> MovingConditions = new HashSet<Condition>
		{
			Condition.MoveUp,
			Condition.MoveDown,
			Condition.MoveUpPercent,
			Condition.MoveDownPercent,
		};

		public static HashSet<Condition> MovingPriceValueConditions = new HashSet<Condition>
		{
			Condition.MoveUp,
			Condition.MoveDown,
		};

		public static HashSet<Condition> MovingPricePercentConditions = new HashSet<Condition>
		{
			Condition.MoveUpPercent,
			Condition.MoveDownPercent,
		};

		protected abstract Alert CreateAlert();

		public abstract void SetAlertsValues(Alert modifiedAlert);

		/// <summary>
		/// Null until ProcessOk succeeds. After the dialog closes with a true result, it holds the
		/// alert built from the dialog's values.
		/// </summary>
		public Alert Alert { get; private set; }

        public ObservableCollection<EmailItemViewModel> Emails { get; set; }

        /// <summary>
        /// Null when there are no active accounts and no alert being edited, because the
        /// constructor then selects nothing.
        /// </summary>
        public IList SelectedAccounts { get; set; }

		/// <summary>
		/// A separate list holding the accounts selected at construction, used as the initial
		/// selection for the accounts control.
		/// </summary>
		public IList DefSelectedAccounts
		{
			get { return _defSelectedAccounts; }
			set
			{
				if (Equals(value, _defSelectedAccounts))
				{
					return;
				}
				_defSelectedAccounts = value;
				OnPropertyChanged("DefSelectedAccounts");
			}
		}

		/// <summary>
		/// Lets the caller tell which button closed the dialog: Save-and-Run sets it to true and OK
		/// sets it to false before ProcessOk runs.
		/// </summary>
		public bool SaveAndRun { get; set; }

		public ICommand PlaySoundCommand
		{
			get { return _playSoundCommand; }
			set
			{
				if (Equals(value, _playSoundCommand))
				{
					return;
				}
				_playSoundCommand = value;
				OnPropertyChanged("PlaySoundCommand");
			}
		}

        public ICommand AddEmailCommand
        {
            get { return _addEmailCommand; }
            set
            {
                if (Equals(value, _addEmailCommand))
                {
                    return;
                }
                _addEmailCommand = value;
                OnPropertyChanged("AddEmailCommand");
            }
        }

		public ICollectionView Symbols
		{
			get { return _symbols; }
			set
			{
				if (Equals(value, _symbols))
				{
					return;
				}
				_symbols = value;
				OnPropertyChanged("Symbols");
			}
		}

		public string SelectedSymbol
		{
			get { return _selectedSymbol; }
			set
			{
				if (value == _selectedSymbol)
				{
					return;
				}
				_selectedSymbol = value;
				OnPropertyChanged("SelectedSymbol");
			}
		}

		public Condition SelectedCondition
		{
			get { return _selectedCondition; }
			set
			{
				if (value == _selectedCondition)
				{
					return;
				}
				_selectedCondition = value;
				OnPropertyChanged("SelectedCondition");
			}
		}

		/// <summary>
		/// Only UTC values are accepted. Any other Kind throws ArgumentException before the
		/// equality check, so even a value equal to the current one is rejected if its Kind is not
		/// Utc.
		/// </summary>
		public DateTime SelectedDateUtc
		{
			get { return _selectedDateUtc; }
			set
			{
				if (value.Kind != DateTimeKind.Utc)
				{
					throw new ArgumentException();
				}
				if (value.Equals(_selectedDateUtc))
				{
					return;
				}
				_selectedDateUtc = value;
				OnPropertyChanged("SelectedDateUtc");
			}
		}

		public Visibility DateVisibility
		{
			get { return _dateVisibility; }
			set
			{
				if (value == _dateVisibility)
				{
					return;
				}
				_dateVisibility = value;
				OnPropertyChanged("DateVisibility");
			}
		}

        public Trigger SelectedTrigger
        {
            get { return _selectedTrigger; }
            set
            {
                if (value == _selectedTrigger)
                {
                    return;
                }
                _selectedTrigger = value;
                OnPropertyChanged("SelectedTrigger");
            }
        }

		public bool UseEmail
		{
			get { return _useEmail; }
			set
			{
				if (value == _useEmail)
				{
					return;
				}
				_useEmail = value;
				OnPropertyChanged("UseEmail");
			}
		}

		public bool UseSound
		{
			get { return _useSound; }
			set
			{
				if (value == _useSound)
				{
					return;
				}
				_useSound = value;
				OnPropertyChanged("UseSound");
			}
		}

		public double? SelectedPrice
		{
			get { return _selectedPrice; }
			set
            {
                // Nullable Equals treats two nulls as equal, so clearing an already empty price
                // raises no notification. The other nullable setters behave the same way.
                if (value.Equals(_selectedPrice))
				{
					return;
				}
                _selectedPrice = value;
                OnPropertyChanged("SelectedPrice");
			}
		}

		public Visibility PriceVisibility
		{
			get { return _priceVisibility; }
			set
			{
				if (value == _priceVisibility)
				{
					return;
				}
				_priceVisibility = value;
				OnPropertyChanged("PriceVisibility");
			}
		}

		public string SelectedName
		{
			get { return _selectedName; }
			set
			{
				if (value == _selectedName)
				{
					return;
				}
				_selectedName = value;
				OnPropertyChanged("SelectedName");
			}
		}

        public string Comment
        {
            get { return _comment; }
            set
            {
                if (value == _comment)
                {
                    return;
                }
                _comment = value;
                OnPropertyChanged("Comment");
            }
        }

        public ObservableCollection<string> SoundSource
        {
            get { return _soundSource; }
            set
            {
                if (Equals(value, _soundSource))
                {
                    return;
                }
                _soundSource = value;
                OnPropertyChanged("SoundSource");
            }
        }

        public string SelectedSound
        {
            get { return _selectedSound; }
            set
            {
                if (value == _selectedSound)
                {
                    return;
                }
                _selectedSound = value;
                OnPropertyChanged("SelectedSound");
            }
        }

		public string Title 
		{ 
			get { return _title; } 
			set
			{
				if (value == _title)
				{
					return;
				}
				_title = value;
				OnPropertyChanged("Title");
			}
		}

		public Visibility TunnelVisibility
		{
			get { return _tunnelVisibility; }
			set
			{
				if (value == _tunnelVisibility)
				{
					return;
				}
				_tunnelVisibility = value;
				OnPropertyChanged("TunnelVisibility");
			}
		}

		public double? SelectedPriceDelta
		{
			get { return _selectedPriceDelta; }
			set
			{
				if (value.Equals(_selectedPriceDelta))
				{
					return;
				}
				_selectedPriceDelta = value;
				OnPropertyChanged("SelectedPriceDelta");
			}
		}

		public int? SelectedBarsExpiry
		{
			get { return _selectedBarsExpiry; }
			set
			{
				if (value == _selectedBarsExpiry)
				{
					return;
				}
				_selectedBarsExpiry = value;
				OnPropertyChanged("SelectedBarsExpiry");
			}
		}

		public Visibility BarsExpiryVisibility
		{
			get { return _barsExpiryVisibility; }
			set
			{
				if (value == _barsExpiryVisibility)
				{
					return;
				}
				_barsExpiryVisibility = value;
				OnPropertyChanged("BarsExpiryVisibility");
			}
		}

		public double? SelectedUpperBound
		{
			get { return _selectedUpperBound; }
			set
            {
                if (value.Equals(_selectedUpperBound))
				{
					return;
				}
                _selectedUpperBound = value;
                OnPropertyChanged("SelectedUpperBound");
			}
		}

		public double? SelectedLowerBound
		{
			get { return _selectedLowerBound; }
			set
            {
                if (value.Equals(_selectedLowerBound))
				{
					return;
				}
                _selectedLowerBound = value;
                OnPropertyChanged("SelectedLowerBound");
			}
		}

		public double? SelectedPricePercent
		{
			get { return _selectedPricePercent; }
			set
			{
				if (value.Equals(_selectedPricePercent))
				{
					return;
				}
				_selectedPricePercent = value;
				OnPropertyChanged("SelectedPricePercent");
			}
		}

		public Visibility PriceValueVisibility
		{
			get { return _priceValueVisibility; }
			set
			{
				if (value == _priceValueVisibility)
				{
					return;
				}
				_priceValueVisibility = value;
				OnPropertyChanged("PriceValueVisibility");
			}
		}

		public Visibility PricePercentVisibility
		{
			get { return _pricePercentVisibility; }
			set
			{
				if (value == _pricePercentVisibility)
				{
					return;
				}
				_pricePercentVisibility = value;
				OnPropertyChanged("PricePercentVisibility");
			}
		}

		public Frequency? SelectedFrequency
		{
			get { return _selectedFrequency; }
			set
			{
				if (value == _selectedFrequency)
				{
					return;
				}
				_selectedFrequency = value;
				OnPropertyChanged("SelectedFrequency");
			}
		}

		public ObservableCollection<Frequency> SupportedFrequencies
		{
			get { return _supportedFrequencies; }
			set
			{
				if (Equals(value, _supportedFrequencies))
				{
					return;
				}
				_supportedFrequencies = value;
				OnPropertyChanged("SupportedFrequencies");
			}
		}

		public ObservableCollection<AccountParams> AllAccounts { get; set; }

		public DateTime? SelectedExpiryDateUtc
		{
			get { return _selectedExpiryDateUtc; }
			set
			{
				if (value.Equals(_selectedExpiryDateUtc))
				{
					return;
				}
				_selectedExpiryDateUtc = value;
				OnPropertyChanged("SelectedExpiryDateUtc");
			}
		}

		public bool HasExpiryDate
		{
			get { return _hasExpiryDate; }
			set
			{
				if (value == _hasExpiryDate)
				{
					return;
				}
				_hasExpiryDate = value;
				OnPropertyChanged("HasExpiryDate");
			}
		}

		public TradingActionBase TradingAction
		{
			get { return _tradingAction; }
			set
			{
				if (Equals(value, _tradingAction))
				{
					return;
				}
				_tradingAction = value;
				OnPropertyChanged("TradingAction");
			}
		}

		public SoundSet SoundSet
		{
			get { return _soundSet; }
			set
			{
				// Only a different SoundSet instance raises a notification. Changes made inside
				// the same instance go unannounced.
				if (ReferenceEquals(value, _soundSet))
				{
					return;
				}
				_soundSet = value;
				OnPropertyChanged("SoundSet");
			}
		}

		public bool AccountsEnabled
		{
			get { return _accountsEnabled; }
			set
			{
				if (value == _accountsEnabled)
				{
					return;
				}
				_accountsEnabled = value;
				OnPropertyChanged("AccountsEnabled");
			}
		}

		public ICommand SaveAndRunCommand { get; set; }

        public AddAlertBaseViewModel(Alert modifyModifiedAlert = null, double? price = null, HashSet<string> reservedAlertNames = null)
        {
			// Removing the edited alert's own name lets the edit keep that name without ProcessOk
			// reporting a duplicate.
			_reservedAlertNames = reservedAlertNames;
			if (modifyModifiedAlert != null && _reservedAlertNames != null)
			{
				_reservedAlertNames.Remove(modifyModifiedAlert.Name);
			}

			// Only active accounts of the current broker are offered. Ids of an edited alert that
			// match no active account are dropped below.
			AllAccounts = new ObservableCollection<AccountParams>(Core.GlobalCore.Broker.CurrentBroker.Accounts.ToList().Where(x => x.IsActive).ToList());
			
            Emails = new ObservableCollection<EmailItemViewModel>();
            // The user's own email always comes first. When editing, it starts selected only if
            // the alert already sent to it.
            var userEmail = new EmailItemViewModel 
			{ Email = Core.GlobalCore.Connector.UserEmail, IsSelected = modifyModifiedAlert != null && modifyModifiedAlert.Emails.Contains(Core.GlobalCore.Connector.UserEmail) };
            Emails.Add(userEmail);
            foreach (var email in Core.GlobalCore.Connector.Emails)
            {
                if (email.Verified)
                {
                    // Skips verified addresses already in the list, such as the user's own. The
                    // comparison is case-sensitive, so addresses differing only in letter case
                    // appear twice.
                    if (Emails.Any(p => p.Email.Equals(email.Email, StringComparison.InvariantCulture)) == false)
                    {
                        Emails.Add(new EmailItemViewModel { Email = email.Email, IsSelected = modifyModifiedAlert != null && modifyModifiedAlert.Emails.Contains(email.Email)});
                    }
                }
            }


			if (modifyModifiedAlert != null && modifyModifiedAlert.Ids != null)
			{
				// Account ids are matched ignoring case.
				SelectedAccounts = AllAccounts.Where(p => modifyModifiedAlert.Ids.Any(q => p.AccountID.Equals(q, StringComparison.InvariantCultureIgnoreCase))).ToList();
				DefSelectedAccounts = SelectedAccounts.OfType<AccountParams>().ToList();
			}
			else
			{
				// With no alert to edit, the default account is selected, or else the first active
				// one. With no active accounts, the selection stays null.
				var account = AllAccounts.FirstOrDefault(p => p.IsDefault);
				if (account == null && AllAccounts.Count > 0)
				{
					account = AllAccounts.First();
				}

				if (account != null)
				{
					SelectedAccounts = new List<AccountParams>
					                   	{
					                   		account
					                   	};
					DefSelectedAccounts = SelectedAccounts.OfType<AccountParams>().ToList();
				}
			}

            SupportedFrequencies = new ObservableCollection<Frequency>();
            ((Frequency[])Enum.GetValues(typeof(Frequency))).ForEach(type => SupportedFrequencies.Add(type));
            SelectedFrequency = SupportedFrequencies.FirstOrDefault();
            SelectedTrigger = Trigger.Price;
			// Drops the seconds of the current minute and adds five minutes. For example, 10:07:42
			// becomes 10:12:00, with the milliseconds kept. DateTime.UtcNow has Kind Utc, so the
			// setter's check passes.
			SelectedDateUtc = DateTime.UtcNow.AddSeconds(DateTime.UtcNow.Second * -1).AddMinutes(5);
			SelectedBarsExpiry = 1;
			SelectedName = "New Alert";
			// The same price seeds the single price and both channel bounds, so a channel starts
			// with zero width until the user edits it.
			SelectedPrice = price;
			SelectedUpperBound = price;
			SelectedLowerBound = price;
			SelectedPricePercent = 0.01;
			SelectedPriceDelta = 0.0001;
			SelectedExpiryDateUtc = DateTime.UtcNow.AddHours(1);
			TradingAction = new OpenOrderAction();
			// Appends a counter until the name is free. For example, with "New Alert" and "New
			// Alert_1" reserved, the loop tries "New Alert_1", then settles on "New Alert_2".
			if (_reservedAlertNames != null && _reservedAlertNames.Contains(SelectedName))
			{
				var index = 1;
				var templateName = SelectedName;
				do
				{
					SelectedName = string.Format("{0}_{1}", templateName, index++);
				} while (_reservedAlertNames.Contains(SelectedName));
			}
            // SoundSource must be filled before SelectedSound is read from it. When the Alerts
            // folder is missing, SoundSource is empty, SelectedSound becomes null, and the play
            // command is disabled.
            InitializeSounds();
            SelectedSound = SoundSource.FirstOrDefault();
			SelectedCondition = Condition.Crossing;
            Title = "Create Alert";

            // The edit path overwrites the defaults set above, including the generated unique
            // name.
            if (modifyModifiedAlert != null)
            {
                IsModification = true;
                SelectedName = modifyModifiedAlert.Name;
                SelectedCondition = modifyModifiedAlert.Condition;
                UseSound = modifyModifiedAlert.UseSoundAlert;
                UseEmail = modifyModifiedAlert.UseEmail;
                SelectedSound = modifyModifiedAlert.Sound ?? SoundSource.FirstOrDefault();

                SelectedFrequency = modifyModifiedAlert.Frequency;
                SelectedTrigger = modifyModifiedAlert.Trigger;
				HasExpiryDate = modifyModifiedAlert.HasExpiryDate;
				SelectedExpiryDateUtc = modifyModifiedAlert.ExpiryDateUtc;
				Comment = modifyModifiedAlert.Comment;

				if (modifyModifiedAlert.TradingAction != null)
				{
					// The trading action is cloned, so edits made in the dialog do not reach the
					// original alert unless it is saved.
					TradingAction = modifyModifiedAlert.TradingAction.Clone();
				}

				SoundSet = modifyModifiedAlert.SoundMGR;
                // SetAlertsValues is abstract and runs inside this base constructor, before the
                // derived constructor body. An override can only rely on state already set up by
                // that time.
                SetAlertsValues(modifyModifiedAlert);
            }
            else
            {
                // A new alert starts from the common settings saved by the last successful OK or
                // Save-and-Run.
                LoadLastAlertSettings();
            }

			// Both the edited alert and the saved settings can leave SoundSet null, so a fresh one
			// is created and given its first sound.
			if (SoundSet == null)
			{
				SoundSet = new SoundSet();
			}
			if (string.IsNullOrEmpty(SoundSet.SelectedSound))
			{
				SoundSet.SelectedSound = SoundSet.SoundSource.FirstOrDefault();
			}

            // At least one email is always selected, falling back to the user's own, so turning on
            // email does not fail Validate by default.
            if (Emails.Any(p => p.IsSelected) == false)
            {
                userEmail.IsSelected = true;
            }

			// Commands are created only after all state is set, because their CanExecute calls
			// Validate, which reads that state.
			SaveAndRunCommand = new DelegateCommand(SaveAndRunExecute, OkCanExecute);
            OkCommand = new DelegateCommand(OkExecute, OkCanExecute);
            CancelCommand = new DelegateCommand(DefaultCancelExecute);
            PlaySoundCommand = new DelegateCommand(PlaySoundExecute, PlaySoundCanExecute);
            AddEmailCommand = new DelegateCommand(AddEmailExecute);
            // Setting SelectedCondition above raises no notification if the value did not change,
            // so visibility is computed here explicitly as well.
            InvalidateVisibilityState();
        }

		/// <summary>
		/// Shares its file path with SaveLastAlertSettings. A missing or unreadable file is logged
		/// and the constructor's defaults stay in place.
		/// </summary>
		private void LoadLastAlertSettings()
		{
			var lastSettingsPath = Path.Combine(Core.SettingsDirectory, Core.LastAlertCommonSettings + Core.AlertExtension);
			LastAlertSettings lastAlertSettings = null;
			try
			{
				lastAlertSettings = SerializerHelper.ContractDeserialize<LastAlertSettings>(lastSettingsPath, null);
			}
			catch (Exception exc)
			{
				_logger.Error("Failed to load last alert settings: " + exc);
			}
			if (lastAlertSettings != null)
			{
				SelectedFrequency = lastAlertSettings.Frequency;
				SelectedExpiryDateUtc = lastAlertSettings.ExpiryDate;
				SelectedTrigger = lastAlertSettings.Trigger;
				UseEmail = lastAlertSettings.UseEmail;
				// Saved selections only turn emails on and never clear a selection. Saved
				// addresses that are no longer in the list are ignored.
				foreach (var email in lastAlertSettings.Emails)
				{
					var emailVM = Emails.FirstOrDefault(p => p.Email.Equals(email.Email, StringComparison.InvariantCulture));
					if (emailVM != null && email.IsSelected)
					{
						emailVM.IsSelected = true;
					}
				}
				HasExpiryDate = lastAlertSettings.HasExpiryDate;
				// Replaces the whole SoundSet, possibly with null. The constructor then
				// substitutes a new one.
				SoundSet = lastAlertSettings.SoundSet;
				UseSound = lastAlertSettings.UseSound;
			}
		}

        private void AddEmailExecute(object o)
        {
            Core.GlobalCore.MainWindow.ManageEmails();
        }

		/// <summary>
		/// Looks in an Alerts folder relative to the current working directory and keeps file names
		/// without the .wav extension. PlaySoundExecute appends the extension again to build the
		/// path.
		/// </summary>
		private void InitializeSounds()
		{
			SoundSource = new ObservableCollection<string>();
			if (Directory.Exists("Alerts") == false)
			{
				return;
			}
			var files = Directory.GetFiles("Alerts", "*.wav");
			foreach (var file in files)
			{
				var name = Path.GetFileNameWithoutExtension(file);
				SoundSource.Add(name);
			}
		}

		private bool OkCanExecute(object o)
		{
			return Validate();
		}

		/// <summary>
		/// Acts as CanExecute for both OK and Save-and-Run, so it runs whenever the commands are
		/// re-queried. It also has side effects: it creates SoundSet if it is null and sets
		/// AccountsEnabled from the trading action, which ProcessOk uses to decide whether to store
		/// account ids.
		/// </summary>
		public virtual bool Validate()
		{
			if (string.IsNullOrEmpty(SelectedName))
			{
				return false;
			}
			if (UseEmail)
			{
				if (Emails == null)
				{
					return false;
				}

				if (Emails.Any(p => p.IsSelected) == false)
				{
					return false;
				}
			}

			// An expiry date is checked only when enabled and set. A time already in the past, or
			// one whose distance in milliseconds exceeds long.MaxValue, fails validation.
			if (HasExpiryDate)
			{
				if (SelectedExpiryDateUtc.HasValue)
				{
					var diff = SelectedExpiryDateUtc.Value - DateTime.UtcNow;
					if (diff.TotalMilliseconds > long.MaxValue)
					{
						return false;
					}
					if (DateTime.UtcNow > SelectedExpiryDateUtc.Value)
					{
						return false;
					}
				}
			}

			if (SoundSet == null)
			{
				SoundSet = new SoundSet();
			}

			// The sound requirement is checked against SoundSet.SelectedSound, not against
			// SelectedSound.
			if (UseSound && string.IsNullOrEmpty(SoundSet.SelectedSound))
			{
				return false;
			}

			if (TradingAction != null)
			{
				// An open-order action needs accounts only when it carries an order. A
				// close-position action always needs them. Any other action leaves AccountsEnabled
				// unchanged.
				var orderV = TradingAction as OpenOrderAction;
				if (orderV != null)
				{
					AccountsEnabled = orderV.Order != null;
					if (orderV.Order != null)
					{
						if (SelectedAccounts == null || SelectedAccounts.Count == 0)
						{
							return false;
						}
					}
				}
				else if (TradingAction is ClosePositionAction)
				{
					AccountsEnabled = true;
					if (SelectedAccounts == null || SelectedAccounts.Count == 0)
					{
						return false;
					}
				}
			}

			return true;
		}

		private void SaveAndRunExecute(object o)
		{
			SaveAndRun = true;
			ProcessOk();
		}

		private void OkExecute(object o)
		{
			SaveAndRun = false;
			ProcessOk();
		}

		/// <summary>
		/// A reserved name shows a warning and returns without closing the dialog or creating
		/// Alert. Otherwise the alert is built, the common settings are saved, and the dialog
		/// closes with a true result.
		/// </summary>
		private void ProcessOk()
		{
			if (_reservedAlertNames != null && _reservedAlertNames.Contains(SelectedName))
			{
				MessageBox.Show("Alert with same name already exists", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}
            Alert = CreateAlert();
			// The action is cloned, so the returned alert does not share its TradingAction with
			// this view model.
			Alert.TradingAction = TradingAction.Clone();
            Alert.Name = SelectedName;
			Alert.Comment = Comment;
            Alert.UseEmail = UseEmail;
            Alert.UseSoundAlert = UseSound;
			// Account ids are stored only when the last Validate enabled accounts. Otherwise the
			// alert gets an empty list, never null.
			if (SelectedAccounts != null && AccountsEnabled)
			{
                Alert.Ids = SelectedAccounts.OfType<AccountParams>().Select(p => p.AccountID).ToList();
			}
			else
			{
				Alert.Ids = new List<string>();
			}
	        // With sound off, Alert.Sound keeps whatever CreateAlert set.
	        if (UseSound)
	        {
		        Alert.Sound = SelectedSound;
	        }

            // Requires SelectedFrequency to hold a value. The constructor sets it to the first
            // supported frequency, and an edited or saved value replaces it.
            Alert.Frequency = SelectedFrequency.Value;
			Alert.HasExpiryDate = HasExpiryDate;
			Alert.ExpiryDateUtc = SelectedExpiryDateUtc;
			Alert.SoundMGR = SoundSet;
			// The email list is always replaced. It stays empty when email is off, even if
			// addresses are still ticked.
			Alert.Emails = new EmailCollection();
			if (UseEmail)
			{
				var items = Emails.ToList();
				foreach (var email in items)
				{
					if (email.IsSelected)
					{
						Alert.Emails.Add(email.Email);
					}
				}
			}

			SaveLastAlertSettings();

			DialogResult = true;
		}

		private void SaveLastAlertSettings()
		{
			// The email list is copied, but its items are the same view-model objects shown in the
			// dialog.
			var lastSettings = new LastAlertSettings
			                   	{
			                   		Frequency = SelectedFrequency,
			                   		ExpiryDate = SelectedExpiryDateUtc,
			                   		Trigger = SelectedTrigger,
			                   		Emails = new List<EmailItemViewModel>(Emails),
			                   		UseEmail = UseEmail,
			                   		HasExpiryDate = HasExpiryDate,
			                   		SoundSet = SoundSet,
			                   		UseSound = UseSound,
			                   	};
			var lastSettingsPath = Path.Combine(Core.SettingsDirectory, Core.LastAlertCommonSettings + Core.AlertExtension);
			try
			{
				// A failed save is only logged, so ProcessOk still closes the dialog.
				SerializerHelper.ContractSerialize(lastSettingsPath, lastSettings, null);
			}
			catch (Exception exc)
			{
				_logger.Error("Failed to save last alert settings: " + exc);
			}
		}

        private void PlaySoundExecute(object o)
        {
            // The path is rebuilt from the chosen name in the same relative Alerts folder that
            // InitializeSounds reads. A missing file or a playback error is reported in a message
            // box.
            var path = Path.Combine("Alerts", string.Format("{0}.wav", SelectedSound));
			if (File.Exists(path))
			{
				try
				{
					using (var player = new System.Media.SoundPlayer(path))
					{
						player.Play();
					}
				}
				catch (Exception exc)
				{
					MessageBox.Show("Play sound error: " + exc.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			else
			{
				MessageBox.Show("File not exist: " + path, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
        }

        private bool PlaySoundCanExecute(object o)
        {
            return !string.IsNullOrEmpty(SelectedSound);
        }

		/// <summary>
		/// Every property notification passes through here. A change of SelectedCondition also
		/// recalculates which input groups are shown.
		/// </summary>
		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);
			if (propertyName == SelectedConditionPropertyName)
			{
				InvalidateVisibilityState();
			}
		}

		/// <summary>
		/// Each group is shown only for its condition set. For example, MoveUpPercent shows the
		/// bars-expiry and percent inputs and hides the price, date, channel and delta inputs,
		/// while Time shows only the date input.
		/// </summary>
		private void InvalidateVisibilityState()
        {
			PriceVisibility = PriceConditions.Contains(SelectedCondition) ? Visibility.Visible : Visibility.Collapsed;
			DateVisibility = SelectedCondition == Condition.Time ? Visibility.Visible : Visibility.Collapsed;
			TunnelVisibility = TunnelsConditions.Contains(SelectedCondition) ? Visibility.Visible : Visibility.Collapsed;
			BarsExpiryVisibility = MovingConditions.Contains(SelectedCondition) ? Visibility.Visible : Visibility.Collapsed;
            PricePercentVisibility = MovingPricePercentConditions.Contains(SelectedCondition) ? Visibility.Visible : Visibility.Collapsed;
            PriceValueVisibility = MovingPriceValueConditions.Contains(SelectedCondition) ? Visibility.Visible : Visibility.Collapsed;            
        }
    }
}
