/*
 * Abstract base for serializable chart alerts that manages each alert's lifecycle, expiry and
 * notifications. Both the constructor and deserialization go through Initialize, which builds the
 * timers, lets the subclass fill in its state through InitializeInternal and requires a Condition.
 * Start checks expiry and arms the expiry timer, then clears the paused, stopped and cooldown
 * flags. Subclasses call OnAlert when they fire: it plays sounds, raises AlertFired and queues
 * emails. Pause either arms a one-shot rearm timer that calls Start again or, for Once, stops the
 * alert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Runtime.Serialization;
using System.Threading;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.Chart.SoundManager;
using LORRIRIA.Interfaces;
using NLog;
using Timer = System.Timers.Timer;

namespace LORRIRIA.Chart.Alerts
{
	[DataContract]
	[KnownType(typeof(EmailCollection))]
	[KnownType(typeof(TradingActionBase))]
	[KnownType(typeof(OpenOrderAction))]
	[KnownType(typeof(ClosePositionAction))]
	[KnownType(typeof(AtsOrder))]
	[KnownType(typeof(EPriceUnit))]
	[KnownType(typeof(Order))]
	[KnownType(typeof(EOrderSide))]
	[KnownType(typeof(EOrderType))]
	[KnownType(typeof(EPlaceBy))]
	[KnownType(typeof(DateTime))]
	[KnownType(typeof(SoundSet))]
	[KnownType(typeof(List<String>))]
	public abstract class Alert
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		private Timer _frequencyTimer;
		private Timer _expiryTimer;
		private bool _isFrequencyCooldown;

		/// <summary>
		/// Set by InternalStart, and read and then cleared by StartWithInfo.
		/// </summary>
		protected string _startErrorMessage;

		#region Properties

		[DataMember]
		public bool UseSMS { get; set; }

		[DataMember]
		public bool UseEmail { get; set; }

		[DataMember]
		public EmailCollection Emails { get; set; }

		[DataMember]
		public String Name { get; set; }

		[DataMember]
		public String Comment { get; set; }
		[DataMember]
		public String Sound { get; set; }
		[DataMember]
		public bool UseSoundAlert { get; set; }
		[DataMember]
		public Condition Condition { get; protected set; }
		[DataMember]
		public Frequency Frequency { get; set; }
		[DataMember]
		public DateTime? ExpiryDateUtc { get; set; }
		[DataMember]
		public DateTime CreationDateUtc { get; set; }
		[DataMember]
		public bool HasExpiryDate { get; set; }
		[DataMember]
		public Trigger Trigger { get; set; }
		[DataMember]
		public TradingActionBase TradingAction { get; set; }
		[DataMember]
		public SoundSet SoundMGR { get; set; }
		[DataMember]
		public List<String> Ids { get; set; }
		/// <summary>
		/// Not a data member, so Initialize gives the alert a new ID each time it is created or
		/// loaded.
		/// </summary>
		public string ID { get; set; }
		public AlertTag Tag { get; set; }
		public bool IsPaused { get; protected set; }
		public bool IsFrequencyCooldown 
		{
			get
			{ 
				return _isFrequencyCooldown; 
			}
			// FrequencyCooldown is raised only on a real change, so Start raises it when it ends a
			// cooldown that Pause began.
			private set
			{
				if (_isFrequencyCooldown == value)
					return;

				_isFrequencyCooldown = value;
				OnFrequencyCooldown();
			}
		}
		[DataMember]
		public bool WasRunning { get; set;}
		public bool IsStopped { get; protected set; }

		#endregion
		#region Events

		public event EventHandler AlertFired;
		public event EventHandler StatusChanged;
		public event EventHandler FrequencyCooldown;

		#endregion

		/// <summary>
		/// TradingAction is assigned after Initialize, so it replaces anything InitializeInternal
		/// put there.
		/// </summary>
		protected Alert()
		{
			Ids = new List<String>();
			Emails = new EmailCollection();
			SoundMGR = new SoundSet();
			CreationDateUtc = DateTime.UtcNow;
			Initialize();
			TradingAction = new OpenOrderAction();
		}

		#region Methods
		#region Initializing
		/// <summary>
		/// DataContractSerializer does not run constructors, so this rebuilds the timers, flags, ID
		/// and Tag, and covers data with no Ids.
		/// </summary>
		[OnDeserialized]
		public void OnDeserialized(StreamingContext context)
		{
			Initialize();
		}

		public virtual void Initialize()
		{
			IsStopped = true;
			IsPaused = true;
			_frequencyTimer = new Timer();
			_frequencyTimer.AutoReset = false;
			_frequencyTimer.Elapsed += FrequencyTimerOnElapsed;
			_expiryTimer = new Timer();
			_expiryTimer.AutoReset = false;
			_expiryTimer.Elapsed += ExpiryTimerOnElapsed;

			InitializeInternal();

			// Condition must be non-None by this point, either set by InitializeInternal or
			// restored from serialized data.
			if (Condition == Condition.None)
				throw new ArgumentException();

			ID = Guid.NewGuid().ToString();
			Tag = new AlertTag();
			if (Ids == null) Ids = new List<string>();
		}

		public abstract void InitializeInternal();


		#endregion

		// -|-

		public bool Start()
		{
			if (!InternalStart())
				return false;

			// For example, an OpenOrderAction with no Order gives WasRunning true, while a
			// ClosePositionAction gives false.
			var orderAction = TradingAction as OpenOrderAction;
			if (orderAction != null && orderAction.Order == null)
			{
				WasRunning = true;
			}
			else
			{
				WasRunning = false;
			}

			IsPaused = false;
			IsStopped = false;
			IsFrequencyCooldown = false;
			OnStatusChanged();

			return true;
		}

		public bool StartWithInfo(out string info)
		{
			var res = Start();

			info = _startErrorMessage;
			_startErrorMessage = String.Empty;

			return res;
		}

		/// <summary>
		/// With no expiry date the start succeeds without an expiry timer but still leaves a
		/// message. System.Timers.Timer rejects intervals above int.MaxValue (about 24.8 days). For
		/// example, an expiry 10 days away (864,000,000 ms) is used as is, while one 40 days away
		/// is capped and later rescheduled by ExpiryTimerOnElapsed.
		/// </summary>
		protected virtual bool InternalStart()
		{
			if (!HasExpiryDate)
			{
				_startErrorMessage = "Expiration Date is not set";
				return true;
			}

			if (!ExpiryDateUtc.HasValue)
			{
				_startErrorMessage = "Expiration Date has no value";
				return false;
			}

			var diff = ExpiryDateUtc.Value - DateTime.UtcNow;
			if (diff.Ticks < 0)
			{
				_startErrorMessage = "Alert Expired";
				return false;
			}

			if (diff.TotalMilliseconds >= long.MaxValue)
			{
				_startErrorMessage = "Alert Expired";
				return false;
			}

			if (diff.TotalMilliseconds > int.MaxValue)
			{
				_expiryTimer.Interval = int.MaxValue;
			}
			else
			{
				_expiryTimer.Interval = diff.TotalMilliseconds;
			}
			_expiryTimer.Start();
			return true;
		}

		/// <summary>
		/// Each rearm frequency marks a cooldown and starts the single-shot timer, whose callback
		/// calls Start unless the alert was stopped meanwhile. Once stops the alert, so
		/// StatusChanged is raised twice. Any other value leaves the alert paused with no rearm.
		/// </summary>
		public virtual void Pause()
		{
			IsPaused = true;
			switch (Frequency)
			{
				case Frequency.RearmEvery1Minute:
					IsFrequencyCooldown = true;
					_frequencyTimer.Interval = TimeSpan.FromMinutes(1).TotalMilliseconds;
					_frequencyTimer.Start();
					break;
				case Frequency.RearmEvery5Minute:
					IsFrequencyCooldown = true;
					_frequencyTimer.Interval = TimeSpan.FromMinutes(5).TotalMilliseconds;
					_frequencyTimer.Start();
					break;
				case Frequency.RearmEvery10Minute:
					IsFrequencyCooldown = true;
					_frequencyTimer.Interval = TimeSpan.FromMinutes(10).TotalMilliseconds;
					_frequencyTimer.Start();
					break;
				case Frequency.RearmEvery30Minute:
					IsFrequencyCooldown = true;
					_frequencyTimer.Interval = TimeSpan.FromMinutes(30).TotalMilliseconds;
					_frequencyTimer.Start();
					break;
				case Frequency.RearmEvery1Hour:
					IsFrequencyCooldown = true;
					_frequencyTimer.Interval = TimeSpan.FromHours(1).TotalMilliseconds;
					_frequencyTimer.Start();
					break;
				case Frequency.Once:
					Stop();
					break;

			}
			OnStatusChanged();
		}

		/// <summary>
		/// Stopping both timers keeps a pending rearm or expiry callback from acting. IsPaused is
		/// left unchanged.
		/// </summary>
		public virtual void Stop()
		{
			IsStopped = true;
			WasRunning = false;
			_frequencyTimer.Stop();
			_expiryTimer.Stop();
			OnStatusChanged();
		}

		public virtual String GetDescription()
		{
			return String.Format("Alert: {0}; Chart Name: {1}; Comments: {2}", Name, AlertViewModel.GetChartDescription(this), Comment);
		}

		protected virtual void OnAlertFired()
		{
			var eventHandler = AlertFired;
			if (eventHandler != null)
				eventHandler(this, EventArgs.Empty);
		}

		protected virtual void OnStatusChanged()
		{
			var eventHandler = StatusChanged;
			if (eventHandler != null)
				eventHandler(this, EventArgs.Empty);
		}

		/// <summary>
		/// System.Timers.Timer raises Elapsed on a thread-pool thread, so Start and its events run
		/// off the caller's thread here.
		/// </summary>
		private void FrequencyTimerOnElapsed(object sender, System.Timers.ElapsedEventArgs elapsedEventArgs)
		{
			if (IsStopped) return;
			Start();
		}

		/// <summary>
		/// Sounds play first: the sound set, then a .wav file named by Sound under an Alerts folder
		/// relative to the working directory. AlertFired is raised before any email work.
		/// </summary>
		protected void OnAlert()
		{
			if (UseSoundAlert)
			{
				//Sound
				if (SoundMGR != null)
					SoundMGR.PlaySound();

				string soundFilePath = Path.Combine("Alerts", Sound + ".wav");
				if (File.Exists(soundFilePath))
				{
					try
					{
						using (var sound = new System.Media.SoundPlayer(soundFilePath))
						{
							sound.Play();
						}
					}
					catch (Exception exc)
					{
						Logger.Error("Play sound exeption.", exc);
					}

				}
				else
				{
					Logger.Warn("Play sound file not exist: " + Sound);

				}
			}
			OnAlertFired();
			if (UseEmail)
			{
				// Sending runs on the thread pool so it does not block the caller, and the
				// description is built on that thread.
				System.Threading.ThreadPool.QueueUserWorkItem(state =>
				{
					var message = ToString();
					// Iterating over a copy of Emails guards against changes to the collection
					// during sending. An address is used only if it is a verified entry in the
					// connector's list (case-sensitive) or matches UserEmail ignoring case. A
					// failure is logged and the loop moves on to the next address.
					foreach (var email in Emails.ToList())
					{
						try
						{
							if ((!String.IsNullOrEmpty(email) &&
								 Core.GlobalCore.Connector.Emails.Any(p => p.Email.Equals(email, StringComparison.InvariantCulture) && p.Verified)) ||
								Core.GlobalCore.Connector.UserEmail.Equals(email, StringComparison.InvariantCultureIgnoreCase))
								MailHelper.SendEmail(Core.SenderMailOptions, email, "Alert notification", message, new Attachment[0]);
						}
						catch (Exception e)
						{
							Logger.Error("Failed to send Alert email to: " + email, e);
						}
					}
				});
			}
		}

		public override string ToString()
		{
			return GetDescription();
		}

		protected virtual void OnFrequencyCooldown()
		{
			var eventHandler = FrequencyCooldown;
			if (eventHandler != null)
				eventHandler(this, EventArgs.Empty);
		}

		/// <summary>
		/// Copies only settings: Trigger, TradingAction, ID, Tag, CreationDateUtc and run state are
		/// kept. Emails and SoundMGR are shared by reference, while Ids gets a new list.
		/// </summary>
		public void CopyValuesFrom(Alert alert)
		{
			UseSMS = alert.UseSMS;
			UseEmail = alert.UseEmail;
			Emails = alert.Emails;
			Name = alert.Name;
			Comment = alert.Comment;
			Sound = alert.Sound;
			UseSoundAlert = alert.UseSoundAlert;
			Condition = alert.Condition;
			Frequency = alert.Frequency;
			ExpiryDateUtc = alert.ExpiryDateUtc;
			HasExpiryDate = alert.HasExpiryDate;
			SoundMGR = alert.SoundMGR;
			if (alert.Ids != null) Ids = alert.Ids.ToList();
		}

		/// <summary>
		/// Reschedules until the real expiry, with Math.Max keeping the interval positive. For
		/// example, with 40 days left, the first wait is capped at about 24.8 days, the next is the
		/// remaining 15.2 days, and the firing after expiry calls Stop.
		/// </summary>
		private void ExpiryTimerOnElapsed(object sender, System.Timers.ElapsedEventArgs elapsedEventArgs)
		{
			if (IsStopped) return;
			if (HasExpiryDate && ExpiryDateUtc.HasValue && ExpiryDateUtc.Value > DateTime.UtcNow)
			{
				var remaining = (ExpiryDateUtc.Value - DateTime.UtcNow).TotalMilliseconds;
				_expiryTimer.Interval = Math.Max(1, Math.Min(remaining, int.MaxValue));
				_expiryTimer.Start();
				return;
			}
			Stop();
		}
		
		#endregion
	}
}
