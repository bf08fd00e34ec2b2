/*
 * Acts as the single application hub. It creates the settings folder tree, picks a broker
 * implementation, builds the settings managers and loads their files, and persists charts,
 * baskets, accounts, alerts, trading systems and scripts through XML and DataContract serializers.
 * The static constructor creates the one instance. Its constructor loads the saved time zone
 * first, then creates the directories, the broker and the settings managers, and starts a watchdog
 * thread that detects stalls and reloads feeds and broker logins. DataManagersInitialized must run
 * after DataManager is assigned, because resume, shutdown and alert trading rely on the OCO,
 * trailing and related managers it creates. Alert and trading-system events are routed into order
 * placement or closing, and results are recorded in a journal capped at 1000 entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Microsoft.Office.Interop.Excel;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.Auto_Trading_System.BreakOut;
using LORRIRIA.Broker;
using LORRIRIA.Chart;
using LORRIRIA.Chart.Alerts;
using LORRIRIA.Chart.Alerts.IndicatorAlerts;
using LORRIRIA.Chart.Alerts.ObjectAlerts;
using LORRIRIA.Classes;
using LORRIRIA.Classes.AppColors;
using LORRIRIA.DataManager;
using LORRIRIA.EconomicCalendar.Presentation.View.UserControls;
using LORRIRIA.GlobalSettings;
using LORRIRIA.Helpers;
using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;
using LORRIRIA.PernissionManager;
using LORRIRIA.ShortCuts;
using LORRIRIA.SettingsManagers;
using static LORRIRIA.SettingsManagers.NewsSettingsManager;
using LORRIRIA.SmartToolsTrading;
using LORRIRIA.SmartTrader;
using LORRIRIA.UserServer;
using LORRIRIA.UserServer.CloudManagers;
using LORRIRIA.Windows;
using LORRIRIA.WorkspacePool;
using ModulusFE;
using ModulusFE.LineStudies;
using NDepend.Path;
using NLog;
using IConnector = LORRIRIA.Interfaces.IConnector;

namespace LORRIRIA
{
  /// <summary>
  /// One instance per process, reachable through GlobalCore. The static directory properties below
  /// are filled by the instance constructor, so touching any static member of Core runs the whole
  /// startup sequence first.
  /// </summary>
  public class Core
  {
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Comma-separated credential string. ResumeUCS passes it unchanged to the additional feed's
    /// LoginAdditional.
    /// </summary>
    internal static string KibotCredentials = "<KIBOT_USER>,<KIBOT_PASSWORD>,<KIBOT_KEY>";
    public static string RELEASE_NOTES = "https://docs.example/release-notes";
    public static string SERVER_STATUS = "http://products.example/ucs/serverstatus";
    internal static string Host = "ws://ucsutility.example:20063/";
    /// <summary>
    /// Host name pinged by CheckForInternetConnection.
    /// </summary>
    internal static string PingHost = "ucsutility.example";

    /// <summary>
    /// Static outgoing-mail settings exposed to other code. Port 587 is the standard SMTP
    /// submission port.
    /// </summary>
    public static readonly SenderMailOptions SenderMailOptions = new SenderMailOptions
    {
      From = "ucs.alerts@mail.example",
      Account = "<SMTP_ACCOUNT>",
      Password = "<SMTP_PASSWORD>",
      SmtpAddress = "email-smtp.us-east-1.amazonaws.com",
      SmtpPort = 587
    };

    /// <summary>
    /// Set once in the constructor from the Eastern zone's daylight-saving state at startup. Later
    /// clock changes do not update it.
    /// </summary>
    public bool _estIsDaylightSavingTime;
    public bool _localIsDaylightSavingTime;
    public TimeZoneInfo _appTimeZone;
    public TimeZoneInfo _newTimeZone;
    public TimeZoneInfo _barChartTimeZone;
    /// <summary>
    /// Set by LoadChart(string) to the app zone's base offset minus the chart's saved zone base
    /// offset, for shifting loaded chart objects.
    /// </summary>
    public TimeSpan _deltaTime;
    /// <summary>
    /// Bar chart zone base offset minus the selected zone base offset. For example, Eastern at -5h
    /// with a UTC selection gives -5h. Daylight saving is not included, because only BaseUtcOffset
    /// is used.
    /// </summary>
    public TimeSpan _deltaTimeChart;
    public TimeZoneInfo _est;
    /// <summary>
    /// Backing field for TimeZone. It is null until LoadTimeZone runs in the constructor.
    /// </summary>
    private TimeZoneInfo _timeZone;
    /// <summary>
    /// Set to true whenever the TimeZone setter raises TimeZoneChanged. Nothing here resets it.
    /// </summary>
    public bool changedTimeZone;

    /// <summary>
    /// Its ASCII bytes become both the DES key and the IV in XmlSecureSerialize and
    /// XmlSecureDeserialize, so they must encode to a length DES accepts. Trading system and script
    /// files written with it can only be read back with the same value.
    /// </summary>
    internal static readonly string DX_KEY = "<DX_KEY>";
    internal static readonly string PasswordDX_KEY = "<PWD_KY>";
    internal static readonly string UserdDX_KEY = "<USR_KY>";
    internal static readonly string PwdSubKey = "WinJfs";
    internal static readonly string PwdValueKey = "WinJfsA";
    internal static readonly string UserNameValueKey = "WinJfsB";
    internal static readonly string STPwdSubKey = "WinJfsST";
    internal static readonly string PwdValueKeyST = "WinJfsAST";
    internal static readonly string UserNameValueKeyST = "WinJfsBST";

    /// <summary>
    /// Name prefix constants used to tell item kinds apart. ATSLivePrefix is tested in
    /// IsATSIndicator.
    /// </summary>
    internal const string LORRIRIACustomPrefix = "LORRIRIACustom_";
    internal const string ATSLivePrefix = "ATSLive_";

    /// <summary>
    /// Full path of the manual inside DocsDirectory. It is assigned in the constructor before
    /// CopyDocs is queued, which reads it.
    /// </summary>
    internal readonly string ChartingManualInstruction;
    /// <summary>
    /// Relative path, so LoadAccounts resolves broker .srv files against the process working
    /// directory.
    /// </summary>
    internal readonly string ServerConfigFolder = "Meta Trader Servers";

    /// <summary>
    /// Set while a resume is in progress so that overlapping stall detections start only one
    /// reconnect sequence. The lock below guards the test-and-set.
    /// </summary>
    private bool waitForUserConfirmation;
    private object waitForUserConfirmationLocker = new object();

    /// <summary>
    /// Assigned once by the static constructor and never replaced.
    /// </summary>
    public static Core GlobalCore { get; private set; }


    /// <summary>
    /// Passes through to the OrderAdditionalInfoManager singleton rather than holding its own copy.
    /// </summary>
    public OrderAdditionalInfoManager OrderInfoManager
    {
      get { return OrderAdditionalInfoManager.GInstance; }
    }


    public MainWindow MainWindow { get; set; }
    public IDataManager DataManager { get; set; }
    public IExpertWorkspaceManager ExpertWorkspaceManager { get; set; }
    public CloudItemsManager CloudItemsManager { get; set; }
    public ISecuteSLTPManager SecuteSLTPManager { get; set; }
    /// <summary>
    /// Wraps the active broker. The constructor chooses its implementation, and
    /// DataManagersInitialized later adds the demo broker feeds.
    /// </summary>
    public IBrokerContainer Broker { get; private set; }
    /// <summary>
    /// This and the MultyTargetsManager, TrailingManager, SmartFibsTradingManager and
    /// GridTradingManager properties stay null until DataManagersInitialized runs.
    /// </summary>
    public IOCOManager OCOManager { get; private set; }
    public IMultyTargetsManager MultyTargetsManager { get; private set; }
    public ITrailingManager TrailingManager { get; private set; }
    public ISmartFibsTradingManager SmartFibsTradingManager { get; private set; }
    public TradingAccountInfoManager AccountInfoManager { get; private set; }
    public GridTrading.GridTradingManager GridTradingManager { get; private set; }

    public AlertManager AlertManager { get; set; }

    public UserServerConnector Connector { get; set; }
    public IShortCutManager ShortCutManager { get; private set; }
    public DrawingTemplateManager DrawingTemplateManager { get; private set; }
    public DefaultTemplateManager DefaultTemplateManager { get; set; }
    public ChartSettingsManager ChartSettingsManager { get; set; }
    public ScannerSettingsManager ScannerSettingsManager { get; set; }
    public NewsManager NewsManager { get; set; }
    public WorkspaceSettingsManager WorkspaceManager { get; set; }
    public MarketRatesManager MarketRatesManager { get; set; }
    public GeneralSettings GeneralSettingsManager { get; set; }
    public ApplicationSettingsManager ApplicationSettingsManager { get; set; }
    public AccountsSettingsManager AccountManager { get; set; }
    public CustomIndicatorManager CustomIndicatorManagers { get; set; }
    public IEconomicalCalendarManager EconomicCalendarManager { get; set; }
    public BackTestSettingsManager BackTestSettingsManager { get; set; }
    public PermissionManager PermissionManager { get; private set; }
    /// <summary>
    /// Set to the UTC moment ProcessPowerModeChanged fires, meaning the last time a stall was
    /// detected.
    /// </summary>
    public DateTime SleepDate { get; set; }
    public AutoFibAmountSettingsManager AutoFibAmountSettingsManager { get; private set; }

    /// <summary>
    /// Reads straight from MainWindow, so it throws NullReferenceException until MainWindow is
    /// assigned.
    /// </summary>
    public WorkspacePool.WorkspacePool WorkspacePool
    {
      get { return MainWindow.WorkspacesPool; }
    }

    public SmartTraderExportManager STExportManager { get; set; }

    public event EventHandler<EventArgs<TimeZoneInfo>> TimeZoneChanged;
    /// <summary>
    /// The favorite symbols list. LoadFavorite fills it with at most 40 entries and SaveFavorite
    /// writes it back.
    /// </summary>
    public List<Symbol> Favorite { get; private set; }

    /// <summary>
    /// Changes are applied only for a non-null zone with a different Id. The journal is converted
    /// first, while _timeZone still holds the old zone. After the new zone is stored, listeners,
    /// the broker, open charts and calendars are updated in that order. During construction only
    /// the assignment takes effect, because the broker, MainWindow, the calendar manager and any
    /// subscribers do not exist yet.
    /// </summary>
    public TimeZoneInfo TimeZone
    {
      get { return _timeZone; }
      set
      {
        if (value != null)
        {
          if (_timeZone == null || !_timeZone.Id.Equals(value.Id))
          {
            if (_timeZone != null)
              JournalChangeTimeZone(_timeZone, value);


            if (EconomicCalendarManager != null)
              EconomicCalendarManager.ChangeTimeZone(value);

            _timeZone = value;

            if (TimeZoneChanged != null)
            {
              TimeZoneChanged(this, new EventArgs<TimeZoneInfo>(_timeZone));
              this.changedTimeZone = true;
              // Recomputed only when TimeZoneChanged has subscribers. This also relies on
              // _barChartTimeZone, which the constructor sets after LoadTimeZone, so the
              // constructor computes _deltaTimeChart itself.
              _deltaTimeChart = _barChartTimeZone.BaseUtcOffset - TimeZone.BaseUtcOffset;
            }

            if (Broker != null)
              Broker.CurrentBroker.TimeZone = value;

            if (MainWindow != null)
            {
              // Every open chart reloads so that bars and objects are redrawn in the new zone.
              foreach (ucChart chart in MainWindow.AllCharts)
                chart.ReloadChart();

              foreach (ucECEconomicCalendar ucECEconomicCalendar in MainWindow.AllCalendars)
                ucECEconomicCalendar.Reload();
            }
          }
        }
      }
    }

    /// <summary>
    /// Current wall-clock time in the selected zone. It falls back to UTC while no zone is set.
    /// </summary>
    public DateTime TimeNowAdjustedToTimezone
    {
      get
      {
        if (_timeZone == null)
          return DateTime.UtcNow;
        return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, _timeZone);
      }
    }


    /// <summary>
    /// Starts at MaxValue so that the first watchdog pass computes a negative elapsed time and does
    /// not trigger a resume.
    /// </summary>
    private DateTime _lastActiveTime = DateTime.MaxValue;
    private readonly object _lastActiveTimeLocker = new object();

    public bool UseNewForexEndPoints { get; set; }

    /// <summary>
    /// Shared journal. AddItemToJournal, ClearJournal and JournalChangeTimeZone all access it under
    /// _lockJournal.
    /// </summary>
    internal ObservableCollection<Journal.JournalItem> JournalItems { get; private set; }


    /// <summary>
    /// Runs before any static member is used and builds the single instance. A failure in the
    /// instance constructor therefore surfaces as a TypeInitializationException.
    /// </summary>
    static Core()
    {
      GlobalCore = new Core();
    }

    /// <summary>
    /// The order matters. LoadTimeZone must run before _deltaTimeChart and EconomicCalendarManager
    /// use TimeZone. The directories must exist before the managers that take them are built.
    /// ShortCutManager and DrawingTemplateManager must exist before LoadSettings fills them.
    /// </summary>
    private Core()
    {
      LoadTimeZone();
      Favorite = new List<Symbol>();
      UnlinkedAccounts = new List<AccountParams>();
      var userServer = new UserServer.UserServer();
      Connector = new UserServerConnector(userServer);
      JournalItems = new ObservableCollection<Journal.JournalItem>();

      // A background thread, so it does not keep the process alive at exit. Its above-normal
      // priority keeps scheduling delays from looking like a stall.
      var reconThread = new Thread(ReconnectLoop) { Priority = ThreadPriority.AboveNormal, IsBackground = true };
      reconThread.Start();

      MainSettingsDirectory = GlobalSettings.UltimateChartSettings.MyDocumentFolder;
      // Every folder below follows the same pattern: build the path, then create it if missing.
      // Directory.CreateDirectory also creates any missing parents.
      if (!Directory.Exists(MainSettingsDirectory))
        Directory.CreateDirectory(MainSettingsDirectory);


      ChartTemplateDirectory = MainSettingsDirectory.ToAbsoluteDirectoryPath().GetChildDirectoryWithName("Chart Templates");
      if (!ChartTemplateDirectory.Exists)
        Directory.CreateDirectory(ChartTemplateDirectory.ToString());


      ChartDefaultTemplateDirectory = ChartTemplateDirectory.GetChildDirectoryWithName("Default");
      if (!ChartDefaultTemplateDirectory.Exists)
        Directory.CreateDirectory(ChartDefaultTemplateDirectory.ToString());

      ChartSettingsDirectory = Path.Combine(MainSettingsDirectory, "Chart Settings");
      if (!Directory.Exists(ChartSettingsDirectory))
        Directory.CreateDirectory(ChartSettingsDirectory);


      ChartsDirectory = Path.Combine(MainSettingsDirectory, "Charts");
      if (!Directory.Exists(ChartsDirectory))
        Directory.CreateDirectory(ChartsDirectory);


      SettingsDirectory = Path.Combine(MainSettingsDirectory, "Settings");
      if (!Directory.Exists(SettingsDirectory))
      {
        Directory.CreateDirectory(SettingsDirectory);

        // Runs only when the Settings folder is created for the first time, so a user's edited
        // copy is never overwritten.
        if (File.Exists(Path.Combine(Environment.CurrentDirectory, "Additional instruments.ins")))
          File.Copy(Path.Combine(Environment.CurrentDirectory, "Additional instruments.ins"),
                    Path.Combine(SettingsDirectory, "Additional instruments.ins"));
      }


      WorkspaceDirectory = Path.Combine(MainSettingsDirectory, "Workspaces");
      if (!Directory.Exists(WorkspaceDirectory))
        Directory.CreateDirectory(WorkspaceDirectory);

      LastWorkspaceDirectory = Path.Combine(WorkspaceDirectory, "Last workspaces");
      if (!Directory.Exists(LastWorkspaceDirectory))
        Directory.CreateDirectory(LastWorkspaceDirectory);


      TmpDirectory = Path.Combine(MainSettingsDirectory, "Tmp");
      if (!Directory.Exists(TmpDirectory))
        Directory.CreateDirectory(TmpDirectory);

      BackupWorkspaceDirectory = Path.Combine(WorkspaceDirectory, "Backups");
      if (!Directory.Exists(BackupWorkspaceDirectory))
        Directory.CreateDirectory(BackupWorkspaceDirectory);

      
      BasketsDirectory = Path.Combine(MainSettingsDirectory, "Baskets");
      if (!Directory.Exists(BasketsDirectory))
        Directory.CreateDirectory(BasketsDirectory);
      
      AccountsDirectory = Path.Combine(MainSettingsDirectory, "Accounts");
      if (!Directory.Exists(AccountsDirectory))
        Directory.CreateDirectory(AccountsDirectory);

      CustomIndicatorsDirectory = MainSettingsDirectory.ToAbsoluteDirectoryPath().GetChildDirectoryWithName("Custom indicators");
      if (!CustomIndicatorsDirectory.Exists)
        Directory.CreateDirectory(CustomIndicatorsDirectory.ToString());

      PatternsDirectory = Path.Combine(MainSettingsDirectory, "Patterns");
      if (!Directory.Exists(PatternsDirectory))
        Directory.CreateDirectory(PatternsDirectory);

      OrdersDirectory = Path.Combine(MainSettingsDirectory, "Order");
      if (!Directory.Exists(OrdersDirectory))
        Directory.CreateDirectory(OrdersDirectory);

      SymbolLotsQuantityDirectory = Path.Combine(MainSettingsDirectory, "MarketRateSymbolLotsQuantity");
      if (!Directory.Exists(SymbolLotsQuantityDirectory))
        Directory.CreateDirectory(SymbolLotsQuantityDirectory);

      CustomAlertSoundsDirectory = Path.Combine(MainSettingsDirectory, "CustomAlertSounds");
      if (!Directory.Exists(CustomAlertSoundsDirectory))
        Directory.CreateDirectory(CustomAlertSoundsDirectory);

      DocsDirectory = Path.Combine(MainSettingsDirectory, "Docs");
      if (!Directory.Exists(DocsDirectory))
      {
        Directory.CreateDirectory(DocsDirectory);

        // These copies happen only when Docs is newly created, so the destination is empty except
        // for the TradeScript file, which is checked as well.
        if (File.Exists(Path.Combine(Environment.CurrentDirectory, "Technical Trading.pdf")))
          File.Copy(Path.Combine(Environment.CurrentDirectory, "Technical Trading.pdf"), Path.Combine(DocsDirectory, "Technical Trading.pdf"));

        if (File.Exists(Path.Combine(Environment.CurrentDirectory, "Options Tutorial.pdf")))
          File.Copy(Path.Combine(Environment.CurrentDirectory, "Options Tutorial.pdf"), Path.Combine(DocsDirectory, "Options Tutorial.pdf"));

        if (File.Exists(Path.Combine(Environment.CurrentDirectory, "TradeScript.pdf")) && !File.Exists(Path.Combine(DocsDirectory, "TradeScript.pdf")))
          File.Copy(Path.Combine(Environment.CurrentDirectory, "TradeScript.pdf"), Path.Combine(DocsDirectory, "TradeScript.pdf"));
      }

      ChartingManualInstruction = Path.Combine(DocsDirectory, "Ultimate Charting Manual.pdf");

      LogsDirectory = Path.Combine(MainSettingsDirectory, "Logs");
      if (!Directory.Exists(LogsDirectory))
        Directory.CreateDirectory(LogsDirectory);

      TradingSystemsDirectory = Path.Combine(MainSettingsDirectory, "Trading Systems");
      if (!Directory.Exists(TradingSystemsDirectory))
        Directory.CreateDirectory(TradingSystemsDirectory);

      TradingScriptsDirectory = Path.Combine(MainSettingsDirectory, "Trading Scripts");
      if (!Directory.Exists(TradingScriptsDirectory))
        Directory.CreateDirectory(TradingScriptsDirectory);


      // Refreshes the charting manual off the startup thread.
      ThreadPool.QueueUserWorkItem(CopyDocs);

      DateTime utcTimeNow = DateTime.UtcNow;


      // Uses the Windows zone id. FindSystemTimeZoneById throws if that id is missing from the
      // system registry of zones.
      _est = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
      _estIsDaylightSavingTime = _est.IsDaylightSavingTime(DateTime.Now);
      _barChartTimeZone = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");

      DateTimeOffset utcOffset = new DateTimeOffset(utcTimeNow, TimeSpan.Zero);
      DateTimeOffset estBarTime = utcOffset.ToOffset(_est.GetUtcOffset(utcOffset));

      // Computed here because the TimeZone setter skipped it during LoadTimeZone, when no listener
      // was attached.
      _deltaTimeChart = _barChartTimeZone.BaseUtcOffset - TimeZone.BaseUtcOffset;


      // Needs CustomIndicatorsDirectory, which was assigned a few lines above.
      TryCopyTurboTrader();
      // Broker choice depends only on MT4ServerAPI.dll being present in the working directory.
      // Without it an EmptyBroker is installed. Both branches wire the same journal and
      // broker-changed handlers.
      MetaTraderDLLExist = this.CheckMTDll();
      if (!this.MetaTraderDLLExist)
      {
        System.Windows.MessageBox.Show("Can't find MT4ServerAPI.dll file. Trading is not available.", "Info", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
        this.Broker = (IBrokerContainer)new BrokerContainer();
        this.Broker.InitializeBroker((IBroker)new EmptyBroker.EmptyBroker());
        this.Broker.BrokerJournal += new EventHandler<BrokerJournalEventArgs>(this.BrokerOnBrokerJournal);
        this.Broker.BrokerChanged += new EventHandler<EventArgs>(this.BrokerOnBrokerChanged);
      }
      else
      {
        this.Broker = (IBrokerContainer) new BrokerContainer();
        this.Broker.InitializeBroker((IBroker) new LORRIRIA.Broker.Broker());
        this.Broker.BrokerJournal += new EventHandler<BrokerJournalEventArgs>(this.BrokerOnBrokerJournal);
        this.Broker.BrokerChanged += new EventHandler<EventArgs>(this.BrokerOnBrokerChanged);
      }
      // Each settings manager gets its storage folder now. Their files are read later in
      // LoadSettings.
      DefaultTemplateManager = new DefaultTemplateManager(SettingsDirectory.ToAbsoluteDirectoryPath(),
                                                          ChartTemplateDirectory, ChartDefaultTemplateDirectory);
      ChartSettingsManager = new ChartSettingsManager(ChartSettingsDirectory);
      ScannerSettingsManager = new ScannerSettingsManager(SettingsDirectory);
      NewsManager = new NewsManager(this, SettingsDirectory);
      WorkspaceManager = new WorkspaceSettingsManager(SettingsDirectory.ToAbsoluteDirectoryPath());
      MarketRatesManager = new MarketRatesManager(SettingsDirectory, this);
      GeneralSettingsManager = new GeneralSettings(SettingsDirectory);
      AccountManager = new AccountsSettingsManager(SettingsDirectory);
      ApplicationSettingsManager = new ApplicationSettingsManager(SettingsDirectory);
      CustomIndicatorManagers = new CustomIndicatorManager(CustomIndicatorsDirectory);
      BackTestSettingsManager = new BackTestSettingsManager(SettingsDirectory.ToAbsoluteDirectoryPath());
      AutoFibAmountSettingsManager = new AutoFibAmountSettingsManager(SettingsDirectory);
      PermissionManager = new PermissionManager();

      // Server messages become news items through ConnectorOnMessage.
      Connector.Message += this.ConnectorOnMessage;

      ShortCutManager = new ShortCuts.ShortCutManager();
      // Starts from clones of the default scheme so that later UpdateScheme calls do not change
      // ShortCutHelper.DefaultScheme. LoadSettings then applies the saved overrides.
      ShortCutManager.SetScheme(ShortCutHelper.DefaultScheme.Select(p => p.Clone()).ToList());
      DrawingTemplateManager = new DrawingTemplateManager();
      LoadSettings();

      ExpertWorkspaceManager = new ExpertWorkspaceManager(userServer);
      CloudItemsManager = new CloudItemsManager(userServer);

      AccountInfoManager = new TradingAccountInfoManager(userServer, this.Broker);
      // Built after LoadTimeZone, so it receives the loaded zone directly instead of through the
      // TimeZone setter.
      EconomicCalendarManager = new EconomicalCalendarManager(this.TimeZone, SettingsDirectory, this);

      var sltpManager = SymbolLotsQuantityKeeper.GInstance;
      STExportManager = new SmartTraderExportManager();
    }

    /// <summary>
    /// Stall detector. Every 300 ms it stores the current UTC time. If more than 10 seconds passed
    /// since the previous pass, for example 600 s after the machine wakes from sleep, it queues a
    /// resume. The loop never exits.
    /// </summary>
    private void ReconnectLoop()
    {
      while (true)
      {
        var time = DateTime.UtcNow;
        double elapsed;

        lock (_lastActiveTimeLocker)
        {
          elapsed = (time - _lastActiveTime).TotalSeconds;
          _lastActiveTime = time;
        }

        if (elapsed > 10)
        {
          ThreadPool.QueueUserWorkItem(state => ProcessPowerModeChanged());
        }

        Thread.Sleep(300);
      }
    }

    /// <summary>
    /// Raised by the broker container when its current broker changes.
    /// </summary>
    private void BrokerOnBrokerChanged(object sender, EventArgs eventArgs)
    {
      ClearSymbolMappingCache();
    }

    /// <summary>
    /// Adds a journal line once the economic calendar reports that its events are loaded.
    /// </summary>
    private void EconomicCalendarManagerOnActualEventsAreReady(string s)
    {
      this.AddItemToJournal("Economical calendar", "Events Loaded");
    }


    /// <summary>
    /// Accounts must be loaded into the current broker before LoginToBroker reads them.
    /// </summary>
    public void InitializeBrokerAccounts()
    {
      LoadAccounts();
      LoginToBroker();
    }

    /// <summary>
    /// Only active accounts are used. The default account, or the first active one if none is
    /// marked default, is logged in on the caller's thread, and its exceptions are ignored. The
    /// rest are logged in on a pool thread, each failure goes to the journal, and
    /// AllBrokersConnected is raised afterwards. With three active accounts, one logs in
    /// synchronously and two in the background.
    /// </summary>
    private void LoginToBroker()
    {
      var accounts = Broker.CurrentBroker.Accounts.Where(p => p.IsActive).ToList();

      if (accounts.Count > 0)
      {
        var defaultAccount = accounts.FirstOrDefault(p => p.IsDefault);
        if (defaultAccount == null)
          defaultAccount = accounts.First();

        try
        {
          if (Broker.CurrentBroker.Login(defaultAccount))
          {
            Broker.CurrentBroker.SetDefaultConnection(defaultAccount);
            // Records the connection only when Login returned true.
            AccountInfoManager.UpdateAccountConnectionDate(defaultAccount.AccountID);
          }
        }
        catch
        {
        }

        accounts.Remove(defaultAccount);
      }

      // When exactly one account remains after removing the default, AllBrokersConnected is raised
      // here and again when the background loop finishes.
      if (accounts.Count == 1)
      {
        if (AllBrokersConnected != null)
          AllBrokersConnected(this, EventArgs.Empty);
      }


      ThreadPool.QueueUserWorkItem(state =>
        {
          foreach (AccountParams accountParam in accounts)
          {
            try
            {
              if (Broker.CurrentBroker.Login(accountParam))
                AccountInfoManager.UpdateAccountConnectionDate(accountParam.AccountID);
            }
            catch (Exception)
            {
              AddItemToJournal("Broker", "Failed connect to broker account - " + accountParam.Name);
            }
          }

          if (AllBrokersConnected != null)
            AllBrokersConnected(this, EventArgs.Empty);
        });
    }

    public event EventHandler<EventArgs> AllBrokersConnected;

    /// <summary>
    /// Copies the bundled indicator files from the working directory into the custom indicators
    /// folder once, unless force is set. Files already at the destination are left alone. The
    /// settings flag is saved only after both copy steps, so a thrown exception leaves it unset and
    /// the copy is retried next start.
    /// </summary>
    public void TryCopyTurboTrader(bool force = false)
    {
      if (!Properties.Settings.Default.IsTurboTradesCopied || force)
      {
        try
        {
          // Each destination is checked first, because File.Copy without overwrite throws when the
          // target already exists.
          if (!File.Exists(Path.Combine(CustomIndicatorsDirectory.ToString(), "FX Turbo Trader.cind")))
            File.Copy("FX Turbo Trader.cind", Path.Combine(CustomIndicatorsDirectory.ToString(), "FX Turbo Trader.cind"));

          if (!File.Exists(Path.Combine(CustomIndicatorsDirectory.ToString(), "TUTP 2040 Strategy.cind")))
            File.Copy("UTP 2040 Strategy.cind", Path.Combine(CustomIndicatorsDirectory.ToString(), "TUTP 2040 Strategy.cind"));

          Properties.Settings.Default.IsTurboTradesCopied = true;
          Properties.Settings.Default.Save();
        }
        catch (Exception ex)
        {
          Logger.WarnException("Failed to copy Turbo Trader", ex);
        }
      }
    }

    /// <summary>
    /// Resolves against the current working directory, not the executable's folder.
    /// </summary>
    private bool CheckMTDll()
    {
      return File.Exists("MT4ServerAPI.dll");
    }

    private void ConnectorOnMessage(object sender, MessageEventArgs args)
    {
      NewsManager.AddNews(args.Message, args.Subject, args.PlainText);
    }

    /// <summary>
    /// Deletes the manual first, because File.Copy does not overwrite. If the bundled manual is
    /// missing from the working directory, the old copy is still removed.
    /// </summary>
    private void CopyDocs(object state)
    {
      try
      {
        if (File.Exists(ChartingManualInstruction))
          File.Delete(ChartingManualInstruction);
        if (File.Exists(Path.Combine(Environment.CurrentDirectory, "Ultimate Charting Manual.pdf")))
          File.Copy(Path.Combine(Environment.CurrentDirectory, "Ultimate Charting Manual.pdf"), ChartingManualInstruction);
      }
      catch (Exception exception)
      {
        Logger.Error(exception);
      }
    }


    /// <summary>
    /// Called from the watchdog on a pool thread. It records SleepDate and runs ResumeUCS on the UI
    /// dispatcher, directly if already there and asynchronously otherwise. Before MainWindow exists
    /// it does nothing.
    /// </summary>
    internal void ProcessPowerModeChanged()
    {
      if (MainWindow == null) return;
      SleepDate = DateTime.UtcNow;
      if (MainWindow.Dispatcher.CheckAccess())
      {
        ResumeUCS();
        return;
      }
      MainWindow.Dispatcher.BeginInvoke(new System.Action(() => ResumeUCS()));
    }

    /// <summary>
    /// Two uses: after a stall (dataFeed null), or to switch to a new feed. Caches are cleared
    /// before the guard, so even a duplicate call clears them. The heavy work runs on a pool
    /// thread: log out the feeds, wait, swap the feed if one was given, log in the main and
    /// additional feeds, reset the trading managers, log in again to the broker, hide the reconnect
    /// display, then raise WakeUp.
    /// </summary>
    public void ResumeUCS(IDataFeed dataFeed = null)
    {
      DataManager.ClearCaches();


      lock (this.waitForUserConfirmationLocker)
      {
        if (this.waitForUserConfirmation)
          return;
        this.waitForUserConfirmation = true;
      }

      // The "missing data" notice appears only on the stall path. A deliberate feed switch skips
      // it.
      if (dataFeed == null)
      {
        System.Windows.MessageBox.Show(MainWindow, "The application is missing data, charts will be reloaded.", "Info",
                                       System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
      }

      ThreadPool.QueueUserWorkItem(state =>
        {
          var feed = DataManager.GetFeed();
          if (feed != null)
            feed.Logout();


          var add = DataManager.GetAdditionalFeed();
          if (add != null)
            add.Logout();


          // Pauses between logout and login on each side, giving the feeds and broker time to
          // settle.
          Thread.Sleep(2000);
          if (dataFeed != null)
            DataManager.SetFeed(dataFeed);

          if (DataManager.GetFeed() != null)
          {
            string error = DataManager.GetFeed().LoginMain();
            if (string.IsNullOrWhiteSpace(error))
            {
              MainWindow.HideReconnect();
              System.Windows.MessageBox.Show(
                                             "Failed connection to data feed. Please try to restart program.",
                                             "Error", System.Windows.MessageBoxButton.OK,
                                             System.Windows.MessageBoxImage.Error);
              return;
            }
          }
          var add2 = DataManager.GetAdditionalFeed();
          if (add2 != null)
          {
            bool suc = add2.LoginAdditional(KibotCredentials);
            if (!suc)
            {
              MainWindow.HideReconnect();
              System.Windows.MessageBox.Show(
                                             "Failed connection to data feed. Please try to restart program.",
                                             "Error", System.Windows.MessageBoxButton.OK,
                                             System.Windows.MessageBoxImage.Error);
              return;
            }
          }

          // Completes a feed switch only after both logins have been attempted.
          if (dataFeed != null)
            DataManager.FinishFeedChange();


          Thread.Sleep(2000);

          // These managers come from DataManagersInitialized, so this path requires that method to
          // have run.
          TrailingManager.CleanUp();
          MultyTargetsManager.CleanUp();
          OCOManager.CleanUp();


          if (Broker.CurrentBroker.Accounts.Where(p => p.IsActive) != null)
          {
            // The default flag is captured before Logout and restored afterwards, so that
            // LoginToBroker logs the same default account in first.
            var activeDefualt = Broker.CurrentBroker.Accounts.FirstOrDefault(p => p.IsDefault);
            Broker.CurrentBroker.Logout();
            Thread.Sleep(2000);
            if (activeDefualt != null)
              activeDefualt.IsDefault = true;
            LoginToBroker();
          }

          Thread.Sleep(1000);
          MainWindow.HideReconnect();


          // A closing window skips WakeUp and the final hold. In that case waitForUserConfirmation
          // stays set.
          if (MainWindow.IsClosing) return;
          if (WakeUp != null)
            WakeUp(this, new EventArgs());


          // Stall detections during these 10 seconds are ignored, because the flag is still set.
          // It is cleared without taking the lock.
          Thread.Sleep(TimeSpan.FromSeconds(10));
          this.waitForUserConfirmation = false;
        });
      // Runs on the caller's thread at once, while the reconnect sequence continues in the
      // background and later calls HideReconnect.
      MainWindow.ShowReconnect();
    }

    public event EventHandler<EventArgs> WakeUp;


    /// <summary>
    /// Sends one ping to PingHost with a 5-second timeout. Any reply status other than Success, and
    /// any exception such as a name-resolution failure, gives false.
    /// </summary>
    public static bool CheckForInternetConnection()
    {
      var ping = new Ping();
      try
      {
        var reply = ping.Send(Core.PingHost, (int)TimeSpan.FromSeconds(5).TotalMilliseconds);
        return reply.Status == IPStatus.Success;
      }
      catch
      {
        return false;
      }
    }

    private void BrokerOnBrokerJournal(object sender, BrokerJournalEventArgs eventArgs)
    {
      AddItemToJournal("Broker", eventArgs.Msg, eventArgs.Exception);
    }

    #region Settings

    /// <summary>
    /// Each manager reads its own file. Saved shortcuts are then applied on top of the default
    /// scheme. Saved drawing styles go through ToDrawingTemplate, and invalid ones are dropped
    /// before the template manager is initialized.
    /// </summary>
    private void LoadSettings()
    {
      ((ISettingsManager)DefaultTemplateManager).LoadSettings();
      ((ISettingsManager)ChartSettingsManager).LoadSettings();
      ((ISettingsManager)ScannerSettingsManager).LoadSettings();
      ((ISettingsManager)NewsManager).LoadSettings();
      ((ISettingsManager)WorkspaceManager).LoadSettings();
      ((ISettingsManager)MarketRatesManager).LoadSettings();
      ((ISettingsManager)GeneralSettingsManager).LoadSettings();
      ((ISettingsManager)ApplicationSettingsManager).LoadSettings();
      ((ISettingsManager)BackTestSettingsManager).LoadSettings();
      AutoFibAmountSettingsManager.LoadSettings();

      LoadTradingSystems();
      LoadTradingScripts();
      LoadFavorite();

      if (GeneralSettingsManager.ShortCuts != null)
      {
        // ToList takes a snapshot so the loop is not affected if UpdateScheme touches
        // GeneralSettingsManager.ShortCuts.
        foreach (ShortCut shortCut in GeneralSettingsManager.ShortCuts.ToList())
        {
          ShortCutManager.UpdateScheme(shortCut.Action, shortCut.Key, shortCut.Mod, shortCut.IsEnabled);
        }
      }

      if (GeneralSettingsManager.DrawingStyle != null)
      {
        var templates = GeneralSettingsManager.DrawingStyle.Select(ToDrawingTemplate).Where(p => p != null).ToList();
        DrawingTemplateManager.Initialize(templates);
      }
    }

    /// <summary>
    /// A missing file leaves Favorite unchanged. A readable file replaces the list with at most its
    /// first 40 symbols, so a file with 55 entries loads 40. Errors are logged and leave the list
    /// as it was.
    /// </summary>
    private void LoadFavorite()
    {
      string filePath = Path.Combine(SettingsDirectory, FavoriteFileName + FavoriteExtension);
      if (!File.Exists(filePath)) return;
      try
      {
        var favotites = XmlDeserialize(typeof(List<Symbol>), filePath, typeof(Symbol)) as List<Symbol>;
        if (favotites != null)
        {
          Favorite.Clear();
          if (favotites.Count > 40)
            Favorite.AddRange(favotites.Take(40));
          else
            Favorite.AddRange(favotites);
        }
      }
      catch (Exception ex)
      {
        Logger.WarnException("Failed to LoadFavorite.", ex);
      }
    }

    /// <summary>
    /// Writes a snapshot of Favorite to the same file LoadFavorite reads. FileMode.Create in
    /// XmlSerialize overwrites the previous file.
    /// </summary>
    internal void SaveFavorite()
    {
      string filePath = Path.Combine(SettingsDirectory, FavoriteFileName + FavoriteExtension);
      try
      {
        XmlSerialize(typeof(List<Symbol>), filePath, Favorite.ToList(), typeof(Symbol));
      }
      catch (Exception ex)
      {
        Logger.WarnException("Failed to LoadFavorite.", ex);
      }
    }

    public void ClearSymbolMappingCache()
    {
    }

    /// <summary>
    /// Adds a journal line only when the connection attempt failed.
    /// </summary>
    private void BrokerConnectionCallback(bool res, string s)
    {
      if (!res)
        AddItemToJournal("Broker", "Not connected - " + s);
    }

    /// <summary>
    /// Saves every manager that LoadSettings loaded, in the same order. ShutDown uses its own,
    /// partly different, list.
    /// </summary>
    internal void SaveSettings()
    {
      ((ISettingsManager)DefaultTemplateManager).SaveSettings();
      ((ISettingsManager)ChartSettingsManager).SaveSettings();
      ((ISettingsManager)ScannerSettingsManager).SaveSettings();
      ((ISettingsManager)NewsManager).SaveSettings();
      ((ISettingsManager)WorkspaceManager).SaveSettings();
      ((ISettingsManager)MarketRatesManager).SaveSettings();
      ((ISettingsManager)GeneralSettingsManager).SaveSettings();
      ((ISettingsManager)ApplicationSettingsManager).SaveSettings();
      ((ISettingsManager)BackTestSettingsManager).SaveSettings();
      AutoFibAmountSettingsManager.SaveSettings();
    }


    /// <summary>
    /// Static settings paths, all under the user's documents settings folder. They are set once by
    /// the constructor and then read throughout the application.
    /// </summary>
    internal static string MainSettingsDirectory
    {
      get;
      set;
    }

    internal static IAbsoluteDirectoryPath ChartTemplateDirectory
    {
      get;
      set;
    }

    internal static IAbsoluteDirectoryPath ChartDefaultTemplateDirectory
    {
      get;
      set;
    }

    internal static string ChartSettingsDirectory
    {
      get;
      set;
    }

    internal static string ChartsDirectory
    {
      get;
      set;
    }

    public static string SettingsDirectory
    {
      get;
      set;
    }

    internal static string WorkspaceDirectory
    {
      get;
      set;
    }

    internal static string TmpDirectory
    {
      get;
      set;
    }

    internal static string LastWorkspaceDirectory
    {
      get;
      set;
    }

    internal static string BackupWorkspaceDirectory
    {
      get;
      set;
    }

    internal static string LogsDirectory
    {
      get;
      set;
    }

    internal static string TradingSystemsDirectory
    {
      get;
      set;
    }

    internal static string TradingScriptsDirectory
    {
      get;
      set;
    }

    internal static string BasketsDirectory
    {
      get;
      set;
    }

    internal static string AccountsDirectory
    {
      get;
      set;
    }

    internal static string DocsDirectory
    {
      get;
      set;
    }

    internal static IAbsoluteDirectoryPath CustomIndicatorsDirectory
    {
      get;
      set;
    }

    internal static string PatternsDirectory
    {
      get;
      set;
    }

    internal static string OrdersDirectory
    {
      get;
      set;
    }

    internal static string SymbolLotsQuantityDirectory
    {
      get;
      set;
    }

    /// <summary>
    /// Directory with Custom sounds for alerts
    /// </summary>
    internal static string CustomAlertSoundsDirectory
    {
      get;
      set;
    }

    /// <summary>
    /// True when the broker DLL was found at startup and the real broker was installed.
    /// </summary>
    public bool MetaTraderDLLExist
    {
      get; private set;
    }

    /// <summary>
    /// Returns the XML as a UTF-8 string. No compression step is applied. It uses the cached
    /// serializer for the type.
    /// </summary>
    public static string XmlSerializeWithCompression(Type type, object obj, params Type[] extraTypes)
    {
      using (var ms = new MemoryStream())
      {
        var serializer = GetSerializer(type, extraTypes);
        serializer.Serialize(ms, obj);
        return Encoding.UTF8.GetString(ms.ToArray());
      }
    }

    /// <summary>
    /// FileMode.Create truncates an existing file. Because GetSerializer caches by type only, the
    /// extraTypes of the first call for a type apply to every later call.
    /// </summary>
    public static void XmlSerialize(Type type, string file, object obj, params Type[] extraTypes)
    {
      using (var stream = new FileStream(file, FileMode.Create))
      {
        var serializer = GetSerializer(type, extraTypes);
        serializer.Serialize(stream, obj);
        stream.Flush();
      }
    }

    /// <summary>
    /// Returns the raw XML bytes. ToArray copies the whole buffer regardless of the stream
    /// position.
    /// </summary>
    public static byte[] ByteSerialize(Type type, object obj, params Type[] extraTypes)
    {
      using (var ms = new MemoryStream())
      {
        var serializer = GetSerializer(type, extraTypes);
        serializer.Serialize(ms, obj);
        ms.Seek(0, SeekOrigin.Begin);
        return ms.ToArray();
      }
    }

    /// <summary>
    /// Streams the XML through DES encryption into the file. The key string's ASCII bytes serve as
    /// both key and IV. Disposing the CryptoStream before the file stream writes the final padded
    /// block. A fresh, uncached XmlSerializer is built on each call.
    /// </summary>
    public static void XmlSecureSerialize(Type type, string file, object obj, string key, params Type[] extraTypes)
    {
      using (var stream = File.Open(file, FileMode.Create))
      {
        var tdes = new DESCryptoServiceProvider { Key = Encoding.ASCII.GetBytes(key), IV = Encoding.ASCII.GetBytes(key) };
        using (var cryptoStream = new CryptoStream(stream, tdes.CreateEncryptor(), CryptoStreamMode.Write))
        {
          var serializer = new XmlSerializer(type, extraTypes);
          serializer.Serialize(cryptoStream, obj);
        }
      }
    }

    /// <summary>
    /// Returns null when the file does not exist. Otherwise it returns the deserialized object and
    /// lets parse errors propagate.
    /// </summary>
    public static object XmlDeserialize(Type type, string file, params Type[] extraTypes)
    {
      if (!File.Exists(file)) return null;
      using (var stream = new FileStream(file, FileMode.Open))
      {
        var serializer = GetSerializer(type, extraTypes);
        return serializer.Deserialize(stream);
      }
    }

    /// <summary>
    /// Counterpart of ByteSerialize. It shares the per-type serializer cache, so the first caller's
    /// extraTypes apply.
    /// </summary>
    public static object ByteDeserialize(Type type, byte[] data, params Type[] extraTypes)
    {
      using (var stream = new MemoryStream(data))
      {
        var serializer = GetSerializer(type, extraTypes);
        return serializer.Deserialize(stream);
      }
    }

    /// <summary>
    /// Returns null for a missing file. A wrong key or an unencrypted file raises an exception,
    /// which LoadTradingSystem relies on to fall back to plain XML.
    /// </summary>
    internal static object XmlSecureDeserialize(Type type, string file, string key, params Type[] extraTypes)
    {
      if (!File.Exists(file)) return null;
      using (var stream = File.Open(file, FileMode.Open))
      {
        var tdes = new DESCryptoServiceProvider { Key = Encoding.ASCII.GetBytes(key), IV = Encoding.ASCII.GetBytes(key) };
        using (var cryptoStream = new CryptoStream(stream, tdes.CreateDecryptor(), CryptoStreamMode.Read))
        {
          var serializer = new XmlSerializer(type, extraTypes);
          return serializer.Deserialize(cryptoStream);
        }
      }
    }

    /// <summary>
    /// Keyed by type alone and shared by all the cached serialize and deserialize helpers. Access
    /// is serialized by locking on the dictionary itself.
    /// </summary>
    private static readonly Dictionary<Type, XmlSerializer> _serializerCache = new Dictionary<Type, XmlSerializer>();

    /// <summary>
    /// Returns the cached serializer if one exists. Otherwise it builds and stores one. If
    /// construction throws, the error is logged and one uncached attempt is made, and an exception
    /// from that attempt propagates to the caller.
    /// </summary>
    private static XmlSerializer GetSerializer(Type type, Type[] extraTypes)
    {
      lock (_serializerCache)
      {
        if (_serializerCache.ContainsKey(type))
          return _serializerCache[type];
        try
        {
          var serializer = new XmlSerializer(type, extraTypes);
          _serializerCache.Add(type, serializer);
          return serializer;
        }
        catch (Exception exception)
        {
          Logger.ErrorException("FAILED TO CREATE SERIALIZER FOR TYPE: " + type.ToString(), exception);
          return new XmlSerializer(type, extraTypes);
        }

      }
    }


    /// <summary>
    /// Writes the alerts with DataContractSerializer. KnownAlerts must list every concrete alert
    /// and action type that may appear in the list.
    /// </summary>
    [Obsolete]
    public Result SaveAlerts(IList<SymbolAlert> alertList)
    {
      string filePath = Path.Combine(SettingsDirectory, AlertFileName + AlertExtension);
      try
      {
        using (var file = File.Create(filePath))
          new DataContractSerializer(typeof(IList<SymbolAlert>), Core.KnownAlerts).WriteObject(file, alertList);
      }
      catch (Exception exception)
      {
        Logger.Error("Failed to save alerts: " + exception);
        return Result.False(exception.Message);
      }
      return Result.True;
    }

    /// <summary>
    /// Base file names. Each is combined with the matching extension constant, so AlertFileName
    /// plus AlertExtension gives the alerts file.
    /// </summary>
    internal readonly string AlertFileName="Alerts";
    public static readonly string AlertGlobalFileNameV2="AlertsV2";
    public static readonly string LastAlertCommonSettings="AlertCommon";
    public static readonly string AlertHistoryFileName="AlertHistory";
    internal readonly string FavoriteFileName="Favorites";
    internal readonly string AppColorsFileName="AppColors";

    /// <summary>
    /// Returns the alerts as XML text rather than writing a file. DataContractSerializer writes
    /// UTF-8, which the StreamReader reads back by default. Failures give an empty string.
    /// </summary>
    public string SaveChartIndicatorsAlerts(IList<Alert> alertList)
    {
      try
      {
        using (var stream = new MemoryStream())
        {
          new DataContractSerializer(typeof(IList<Alert>), KnownChartIndicatorsAlerts).WriteObject(stream, alertList);
          stream.Flush();
          stream.Position = 0;
          return new StreamReader(stream).ReadToEnd();
        }
      }
      catch (Exception exception)
      {
        Logger.Error("Failed to save indicator alerts: " + exception);
        return string.Empty;
      }
    }

    /// <summary>
    /// Same as SaveChartIndicatorsAlerts but with the object-alert known types.
    /// LoadChartObjectAlerts must use the same list to read the result.
    /// </summary>
    public string SaveChartObjectAlerts(IList<Alert> alertList)
    {
      try
      {
        using (var stream = new MemoryStream())
        {
          new DataContractSerializer(typeof(IList<Alert>), KnownChartObjectAlerts).WriteObject(stream, alertList);
          stream.Flush();
          stream.Position = 0;
          return new StreamReader(stream).ReadToEnd();
        }
      }
      catch (Exception exception)
      {
        Logger.Error("Failed to save object alerts: " + exception);
        return string.Empty;
      }
    }

    /// <summary>
    /// Makes a first read with the SymbolAlert list contract and, on failure, a second with the
    /// Alert list contract. A missing or unreadable file gives an empty list, never null.
    /// </summary>
    public IList<SymbolAlert> LoadAlerts()
    {
      string filePath = Path.Combine(SettingsDirectory, AlertFileName + AlertExtension);
      SymbolAlert[] alertList = null;
      bool notMatch = false;
      try
      {
        using (var file = File.OpenRead(filePath))
          alertList = (SymbolAlert[])new DataContractSerializer(typeof(IList<SymbolAlert>), KnownAlerts).ReadObject(file);
      }
      catch (Exception exception)
      {
        Logger.Warn("Failed to load alerts: " + exception);
        notMatch = true;
      }

      if (notMatch)
      {
        try
        {
          using (var file = File.OpenRead(filePath))
            alertList = (SymbolAlert[])new DataContractSerializer(typeof(IList<Alert>), KnownAlerts).ReadObject(file);
        }
        catch (Exception exception)
        {
          Logger.Warn("Failed to load alerts: " + exception);
        }
      }

      return alertList == null ? new List<SymbolAlert>() : alertList.ToList();
    }

    /// <summary>
    /// Writes the string back into a stream with StreamWriter, which uses UTF-8, rewinds it and
    /// deserializes. Unlike LoadAlerts, failure returns null.
    /// </summary>
    public IList<Alert> LoadChartIndicatorsAlerts(string data)
    {
      Alert[] alertList;
      try
      {
        using (var stream = new MemoryStream())
        {
          var streamWriter = new StreamWriter(stream);
          streamWriter.Write(data);
          streamWriter.Flush();
          stream.Flush();
          stream.Position = 0;
          alertList = (Alert[])new DataContractSerializer(typeof(IList<Alert>), KnownChartIndicatorsAlerts).ReadObject(stream);

        }
      }
      catch (Exception exception)
      {
        Logger.Warn("Failed to load indicator alerts: " + exception);
        return null;
      }
      return alertList;
    }

    public IList<Alert> LoadChartObjectAlerts(string data)
    {
      Alert[] alertList;
      try
      {
        using (var stream = new MemoryStream())
        {
          var streamWriter = new StreamWriter(stream);
          streamWriter.Write(data);
          streamWriter.Flush();
          stream.Flush();
          stream.Position = 0;
          alertList = (Alert[])new DataContractSerializer(typeof(IList<Alert>), KnownChartObjectAlerts).ReadObject(stream);
        }
      }
      catch (Exception exception)
      {
        Logger.Warn("Failed to load object alerts: " + exception);
        return null;
      }
      return alertList;
    }

    /// <summary>
    /// Known types for DataContractSerializer when reading and writing symbol alerts. A new alert
    /// or trading-action class must be added here, or serializing a list that contains it throws.
    /// </summary>
    public static List<Type> KnownAlerts = new List<Type>
        {
            //alert base
            typeof (Alert),

            typeof(EmailCollection),
        
            //symbol alert
            typeof (QuoteAlert),

            //crossing
            typeof (CrossingAlert),
            typeof (CrossingBaseAlert),
            typeof (CrossingDownAlert),
            typeof (CrossingUpAlert),

            //channel
            typeof (ChannelBaseAlert),
            typeof (EnteringChannelAlert),
            typeof (ExitingChannelAlert),
            typeof (InsideChannelAlert),
            typeof (OutsideChannelAlert),

            //move
            typeof (MoveBaseAlert),
            typeof (MoveDownAlert),
            typeof (MoveDownPercentAlert),
            typeof (MoveUpAlert),
            typeof (MoveUpPercentAlert),

            //price
            typeof (PriceBaseAlert),
            typeof (PriceEqualAlert),
            typeof (PriceLessAlert),
            typeof (PriceLessEqualAlert),
            typeof (PriceMoreAlert),
            typeof (PriceMoreEqualAlert),
            
            //time
            typeof (TimeAlert),

           //ats
            typeof(TradingActionBase),
            typeof(OpenOrderAction),
            typeof(ClosePositionAction),
            typeof(Order),
            typeof(AtsOrder),
            typeof(EPriceUnit),
            typeof(EOrderSide),
            typeof(EOrderType),
            typeof(EPlaceBy),
            typeof(DateTime),
        };

    /// <summary>
    /// Known types for indicator alerts, used by both SaveChartIndicatorsAlerts and
    /// LoadChartIndicatorsAlerts. The two must stay identical for round trips to work.
    /// </summary>
    public static List<Type> KnownChartIndicatorsAlerts = new List<Type>
      {
        //alert base
        typeof (Alert),

        //seriesAlert
        typeof (SeriesAlert),

        //price
        typeof (PriceMoreIndicatorAlert),
        typeof (PriceMoreEqualIndicatorAlert),
        typeof (PriceLessIndicatorAlert),
        typeof (PriceLessEqualIndicatorAlert),
        typeof (PriceEqualIndicatorAlert),
      
        //crossing
        typeof (CrossingUpIndicatorAlert),
        typeof (CrossingIndicatorAlert),
        typeof (CrossingDownIndicatorAlert),
      
        //move
        typeof (MoveBaseIndicatorAlert),
        typeof (MoveUpPercentIndicatorAlert),
        typeof (MoveUpIndicatorAlert),
        typeof (MoveDownPercentIndicatorAlert),
        typeof (MoveDownIndicatorAlert),
      
        //channel
        typeof (ChannelBaseIndicatorAlert),
        typeof (EnteringChannelIndicatorAlert),
        typeof (ExitingChannelIndicatorAlert),
        typeof (InsideChannelIndicatorAlert),
        typeof (OutsideChannelIndicatorAlert),

        typeof(List<string>),  

        //MailingList
        typeof(EmailCollection),
        
        //ats
        typeof(TradingActionBase),
        typeof(OpenOrderAction),
        typeof(ClosePositionAction),
        typeof(Order),
        typeof(AtsOrder),
        typeof(EPriceUnit),
        typeof(EOrderSide),
        typeof(EOrderType),
        typeof(EPlaceBy),
        typeof(DateTime)
      };

    /// <summary>
    /// Known types for alerts tied to chart objects, shared by SaveChartObjectAlerts and
    /// LoadChartObjectAlerts.
    /// </summary>
    public static List<Type> KnownChartObjectAlerts = new List<Type>
      {
        //alert base
        typeof (Alert),

        //email
        typeof (EmailCollection),

        //objectbase
        typeof (ObjectBaseAlert),

        //price
        typeof (MoreObjectAlert),
        typeof (LessObjectAlert),

        //crossing
        typeof (CrossesUpObjectAlert),
        typeof (CrossesObjectAlert),
        typeof (CrossesDownObjectAlert),

        //channel
        typeof (EnteringChannelObjectAlert),
        typeof (ExitingChannelObjectAlert),
        typeof (InsideChannelObjectAlert),
        typeof (OutsideChannelObjectAlert),
        
        //cross In/Out
        typeof (CrossesInObjectAlert),
        typeof (CrossesOutObjectAlert),
        
        //ats
        typeof(TradingActionBase),
        typeof(OpenOrderAction),
        typeof(ClosePositionAction),
        typeof(Order),
        typeof(AtsOrder),
        typeof(EPriceUnit),
        typeof(EOrderSide),
        typeof(EOrderType),
        typeof(EPlaceBy),
        typeof(DateTime)
      };

    /// <summary>
    /// Extra XmlSerializer types for trading systems and scripts, covering polymorphic actions,
    /// ranges and style items. Since the serializer cache keys on type only, this list matters on
    /// the first cached use of each type.
    /// </summary>
    public static readonly Type[] TradingSystemExtraTypes = new[]
        {
            typeof (OpenOrderAction),
            typeof (BasketOrderAction),
            typeof (ClosePositionAction),
            typeof (AtsIndicaroeSaveItem),
            typeof (AtsOrder),
            typeof (DateTime),
            typeof (AtsRange),
            typeof (ActivityRange),
            typeof (PriceRange),
            typeof (DaysRange),
            typeof(DayOfWeek),
            typeof (EntryFrequency),
            typeof (SignalConflict),
            typeof (SeriesProperty),
            typeof(IndicatorDrawType),
            typeof (System.Windows.Media.Color),
            typeof (LinePattern),
            typeof (SeriesSaveItem),
            typeof (AddToPositionSettings),
            typeof (TimeSpan),
            typeof (TimeSpan?),
            typeof (DayBreakItemVM)
        };

    /// <summary>
    /// Extra XmlSerializer types for tradable Fibonacci settings.
    /// </summary>
    public static readonly Type[] TradableFibsExtraTypes = new[]
        {
            typeof (DateTime),
            typeof (AtsRange),
            typeof (ActivityRange),
            typeof (PriceRange),
            typeof (DaysRange),
            typeof(DayOfWeek),
            typeof(PercentageBeyondAStop),
            typeof(TradableSmartFibStyle)
        };

    public System.EventHandler<EventArgs<ucChart>> ATSAdded;
    public System.EventHandler<EventArgs<ucChart>> ATSRemoved;

    /// <summary>
    /// The new Guid links the alert's list entry to later UpdateAlertActionDescription calls. The
    /// trading action runs on a pool thread so the caller is not blocked by broker calls.
    /// </summary>
    public void NotifyAlertRose(Alert alert)
    {
      if (MainWindow == null)
      {
        return;
      }

      var guid = Guid.NewGuid();
      MainWindow.AddAlertToList(alert, guid);
      ThreadPool.QueueUserWorkItem(state => ProcessAlertTradingAction(alert, guid));
    }

    /// <summary>
    /// The symbol comes from the alert's own kind. For a series alert, it comes from the chart that
    /// owns the alert, with the alert's stored symbol as fallback. Other alert kinds do nothing. An
    /// OpenOrderAction places one order per broker id in alert.Ids. A ClosePositionAction closes
    /// matching positions per id. Any other action is ignored.
    /// </summary>
    private void ProcessAlertTradingAction(Alert alert, Guid guid)
    {
      var openOrderAction = alert.TradingAction as OpenOrderAction;
      string symbol = string.Empty;

      if (alert is SymbolAlert)
        symbol = ((SymbolAlert)alert).Symbol;
      else if (alert is ObjectBaseAlert)
        symbol = ((ObjectBaseAlert)alert).Chart.Symbol;
      else if (alert is SeriesAlert)
      {
        var chart = this.MainWindow.AllCharts.FirstOrDefault(p => p.IndicatorsAlertsContainer != null && p.IndicatorsAlertsContainer.Alerts.Contains(alert));
        if (chart != null)
          symbol = chart.Symbol;
        else
          symbol = ((SeriesAlert)alert).Symbol;
      }
      else
        return;

      if (openOrderAction != null)
      {
        ThreadPool.QueueUserWorkItem(state =>
          {
            if (alert.Ids == null)
              return;
            foreach (string id in alert.Ids)
            {
              // When the action's order is not an AtsOrder, the return exits the whole loop, so no
              // remaining ids are processed.
              var order = openOrderAction.Order as AtsOrder;
              if (order == null)
                return;

              // Works on a clone, so per-account changes such as BrokerID and Symbol do not touch
              // the alert's template order.
              var orderCopy = (AtsOrder)order.Clone();


              orderCopy.BrokerID = id;
              // "[Auto]" is a placeholder that means "trade the symbol the alert fired on".
              if (orderCopy.Symbol.Equals("[Auto]") && symbol != null)
              {
                orderCopy.Symbol = symbol;
              }

              orderCopy.Comment = alert.Comment;

              if (ATSSystem.PreProcessAtsOrder(orderCopy, false))
              {
                // Account ids are matched case-insensitively. Ids with no matching account are
                // skipped silently.
                var acc = Core.GlobalCore.Broker.CurrentBroker.Accounts.FirstOrDefault(x => x.AccountID.Equals(id, StringComparison.InvariantCultureIgnoreCase));

                if (acc != null)
                {
                  // When the account does not list the symbol exactly, the first allowed symbol
                  // that CurrencyHelper.AreSymbolsEqual treats as equal is used. If none matches,
                  // the symbol is left unchanged.
                  if (!acc.AccountInfo.AllowedSymbols.Contains(orderCopy.Symbol))
                  {
                    var symbolUsed = acc.AccountInfo.AllowedSymbols.FirstOrDefault(x => CurrencyHelper.AreSymbolsEqual(x, orderCopy.Symbol));
                    if (!string.IsNullOrEmpty(symbolUsed))
                    {
                      orderCopy.Symbol = symbolUsed;
                    }
                  }

                  var result = this.Broker.CurrentBroker.PlaceOrder(orderCopy);
                  this.MainWindow.UpdateAlertActionDescription(alert, result.State ? string.Empty : result.Msg, guid);

                  if (result.State)
                  {
                    // Trailing is checked on the template order, but AddTrailing receives both the
                    // template and the placed copy.
                    if (order.TrailingType != ETrailingType.None)
                      ATSSystem.AddTrailing(order, orderCopy, result);
                    this.AddItemToJournal("Alert manager", string.Format("Order #{0} placed from alert '{1}'.", result.Obj.Ticket, alert.Name));
                  }
                  else
                  {
                    this.AddItemToJournal("Alert manager", string.Format("Failed to place order from alert '{0}', Msg: {1}.", alert.Name, result.Msg));
                  }
                }
              }
            }
          });
      }
      else
      {
        var closeOrderAction = alert.TradingAction as ClosePositionAction;
        if (closeOrderAction == null)
          return;

        ThreadPool.QueueUserWorkItem(state =>
          {
            if (alert.Ids == null)
              return;
            foreach (string id in alert.Ids)
            {
              string actualSymbol = symbol;

              var acc = Core.GlobalCore.Broker.CurrentBroker.Accounts.FirstOrDefault(p => p.AccountID.Equals(id, StringComparison.InvariantCultureIgnoreCase));
              if (acc != null)
              {
                if (!acc.AccountInfo.AllowedSymbols.Contains(actualSymbol))
                {
                  var symbolUsed = acc.AccountInfo.AllowedSymbols.FirstOrDefault(p => CurrencyHelper.AreSymbolsEqual(p, actualSymbol));
                  if (!string.IsNullOrEmpty(symbolUsed))
                    actualSymbol = symbolUsed;
                }
                // AllBuys picks buy positions. Otherwise sell positions are closed.
                var side = closeOrderAction.AllBuys ? EOrderSide.Buy : EOrderSide.Sell;
                var orders = Broker.CurrentBroker.GetOrders(p => p.Symbol.Equals(actualSymbol, StringComparison.InvariantCulture) && p.Side == side && p.BrokerID == id).ToList();
                // Sorted by OpenTime so the oldest positions close first.
                orders.Sort((a, b) => a.OpenTime.CompareTo(b.OpenTime));
                if (orders.Count > 0)
                {
                  // The closes run on yet another pool thread. A failure updates the description
                  // with its message. If nothing failed, the description is cleared at the end.
                  ThreadPool.QueueUserWorkItem(s =>
                                               {
                                                 bool hasErr = false;
                                                 foreach (var order in orders)
                                                 {
                                                   var result = this.Broker.CurrentBroker.CloseOrder(order);
                                                   if (result.State)
                                                   {
                                                     this.AddItemToJournal("Alert manager", string.Format("Order #{0} closed from alert '{1}'.", result.Obj.Ticket, alert.Name));
                                                   }
                                                   else
                                                   {
                                                     hasErr = true;
                                                     this.MainWindow.UpdateAlertActionDescription(alert, result.State ? string.Empty : result.Msg, guid);
                                                     this.AddItemToJournal("Alert manager", string.Format("Failed to close order #{0} from alert '{1}', Msg: {2}.", result.Obj.Ticket, alert.Name, result.Msg));
                                                   }
                                                 }

                                                 if (!hasErr)
                                                 {
                                                   this.MainWindow.UpdateAlertActionDescription(alert, string.Empty, guid);
                                                 }
                                               });
                }
              }
            }
          });
      }
    }

    /// <summary>
    /// Replaces only the entries belonging to the logged-in user, matched case-insensitively, with
    /// the broker's current accounts. Entries of other users stay. If there is no current broker,
    /// the removal still happens but nothing is added or saved.
    /// </summary>
    public void SaveAccounts()
    {
      foreach (AccountParams accountParam in AccountManager.Accounts.ToList().Where(p => p.UserName.Equals(Connector.UserName, StringComparison.InvariantCultureIgnoreCase)))
        AccountManager.Accounts.Remove(accountParam);

      if (Broker.CurrentBroker == null)
        return;

      AccountManager.Accounts.AddRange(Broker.CurrentBroker.Accounts);
      AccountManager.SaveSettings();
    }

    public List<AccountParams> UnlinkedAccounts { get; set; }

    /// <summary>
    /// Reads legacy per-account .acc files and decodes their Base64 passwords. Host and port are
    /// refreshed from the broker's .srv file when one exists. Files without a user name go to
    /// UnlinkedAccounts and stay on disk. Linked ones are merged into AccountManager, when no entry
    /// has the same name and user, and their files are deleted after the settings are saved. The
    /// broker then receives the current user's accounts.
    /// </summary>
    private void LoadAccounts()
    {
      var files = Directory.GetFiles(AccountsDirectory);
      var accounts = new List<AccountParams>();
      var filesToRemove = new List<string>();

      foreach (string file in files)
      {
        try
        {
          if (!AccountExtension.Equals(Path.GetExtension(file), StringComparison.InvariantCultureIgnoreCase))
            continue;

          // Path.Combine with a single argument returns that argument, so this is the file's own
          // path.
          var item = XmlDeserialize(typeof(AccountParams), Path.Combine(file), new Type[0]) as AccountParams;
          if (item != null)
          {
            item.Password = DecodeFrom64(item.Password);

            try
            {
              // Only non-manual accounts that name both a broker and a server take host and port
              // from the server config file. A port that does not parse leaves both values as
              // loaded.
              if (!item.IsManually && !string.IsNullOrEmpty(item.BrokerName) && !string.IsNullOrEmpty(item.ServerName))
              {
                var brokerServerSettings = Path.Combine(ServerConfigFolder, item.BrokerName, item.ServerName + ".srv");
                if (File.Exists(brokerServerSettings))
                {
                  var serverNum = BrokerHelper.GetServerPort(brokerServerSettings).ToString();
                  var serverIP = BrokerHelper.GetServerHost(brokerServerSettings);

                  int portNum;
                  if (!string.IsNullOrEmpty(serverNum)
                    && !string.IsNullOrEmpty(serverIP)
                    && int.TryParse(serverNum, out portNum))
                  {
                    item.Port = portNum;
                    item.Host = serverIP;
                  }
                }
              }
            }
            catch (Exception exception)
            {
              Logger.ErrorException("Failed to get Broker server configuration.", exception);
            }

            if (string.IsNullOrEmpty(item.UserName))
              UnlinkedAccounts.Add(item);
            else
            {
              accounts.Add(item);
              filesToRemove.Add(file);
            }
          }
        }
        catch
        {
        }
      }

      AccountManager.LoadSettings();

      foreach (AccountParams account in accounts)
      {
        if (!AccountManager.Accounts.Any(p => account.Name.Equals(p.Name) && account.UserName.Equals(p.UserName, StringComparison.InvariantCultureIgnoreCase)))
          AccountManager.Accounts.Add(account);
      }

      if (Broker.CurrentBroker == null)
        return;

      foreach (AccountParams accountParam in AccountManager.Accounts.ToList().Where(p => p.UserName.Equals(Connector.UserName, StringComparison.InvariantCultureIgnoreCase)))
        Broker.CurrentBroker.Accounts.Add(accountParam);

      if (filesToRemove.Count > 0)
        AccountManager.SaveSettings();
      foreach (string file in filesToRemove)
      {
        try
        {
          File.Delete(file);
        }
        catch
        {
        }
      }


      // A user with no accounts gets a demo forex and a demo stock account, so the broker is never
      // left empty.
      if (Broker.CurrentBroker.Accounts.Count == 0)
      {
        var demoForexAccount = Broker.CreateDemoForex();
        demoForexAccount.UserName = Connector.UserName;
        Broker.CurrentBroker.Accounts.Add(demoForexAccount);
        var demoStockAccount = Broker.CreateDemoStock();
        demoStockAccount.UserName = Connector.UserName;
        Broker.CurrentBroker.Accounts.Add(demoStockAccount);
      }
    }

    #endregion Settings

    #region Charts\Baskets

    /// <summary>
    /// The file name comes from the basket name, so saving a basket with an existing name
    /// overwrites that file.
    /// </summary>
    public Result SaveBasket(BasketOrder basket)
    {
      try
      {
        XmlSerialize(typeof(BasketOrder), Path.Combine(BasketsDirectory, basket.Name + BasketsExtension), basket);
      }
      catch (Exception exception)
      {
        Logger.Error("Failed to save basket: " + exception);
        return Result.False(exception.Message);
      }
      return Result.True;
    }

    /// <summary>
    /// Loads every file in the baskets folder whose extension matches, ignoring case. Files that
    /// fail to parse are logged and skipped, so one bad file does not stop the others.
    /// </summary>
    public List<BasketOrder> LoadBasket()
    {
      var result = new List<BasketOrder>();
      string[] files = Directory.GetFiles(BasketsDirectory);
      foreach (string file in files)
      {
        try
        {
          if (Path.GetExtension(file) == null || !Path.GetExtension(file).Equals(BasketsExtension, StringComparison.InvariantCultureIgnoreCase)) continue;

          var basket = XmlDeserialize(typeof(BasketOrder), Path.Combine(file)) as BasketOrder;
          if (basket != null)
            result.Add(basket);
        }
        catch (Exception exception)
        {
          Logger.Warn("Failed to load basket: " + exception);
        }
      }
      return result;
    }

    public void DeleteBasket(BasketOrder basket)
    {
      string path = Path.Combine(BasketsDirectory, basket.Name + BasketsExtension);
      if (!File.Exists(path)) return;
      try
      {
        File.Delete(path);
      }
      catch (Exception exception)
      {
        Logger.Warn("Failed to delete basket: " + exception);
      }
    }

    internal const string TemplateExtension=".stt";
    internal static readonly string FavoriteExtension=".fav";
    internal static readonly string ChartExtenstion=".icx";
    internal static readonly string TmpWorkspaceExtension=".tws";
    public static readonly string AlertExtension=".alt";
    public static readonly string AlertHistoryExtension=".hist";
    internal static readonly string TradingSystemExtension=".ats";
    internal static readonly string TradingScriptExtension=".tsc";
    internal static readonly string BasketsExtension=".bsk";
    internal static readonly string AccountExtension=".acc";
    internal static readonly string AppColorsExtension=".col";
    internal static readonly string AdditionalInstrumentsExtension=".ins";
    internal static readonly string CustomIndicatorExtension=".cind";

    /// <summary>
    /// Stores the selected zone's serialized form in the chart so that LoadChart(string) can
    /// compute the shift when the zone later differs.
    /// </summary>
    internal Result SaveChart(ChartSaveItem chartItem, string chart)
    {
      chartItem.chartTimeZoneInfo = TimeZone.ToSerializedString();

      try
      {
        XmlSerialize(typeof(ChartSaveItem), chart, chartItem, BaseStyleSetting.KnownTypes);
      }
      catch (Exception exception)
      {
        Logger.Error("Failed to save chart : " + exception);
        return Result.False(exception.Message);
      }
      return Result.True;
    }

    /// <summary>
    /// In-memory variant returning the XML decoded with Encoding.Default. Errors give an empty
    /// string, which LoadChart(byte[]) cannot parse.
    /// </summary>
    internal string SaveChart(ChartSaveItem chartItem)
    {
      chartItem.chartTimeZoneInfo = TimeZone.ToSerializedString();

      try
      {
        return Encoding.Default.GetString(ByteSerialize(typeof(ChartSaveItem), chartItem, BaseStyleSetting.KnownTypes));
      }
      catch (Exception exception)
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// Unlike the file overload, it does not touch _appTimeZone, _newTimeZone or _deltaTime.
    /// Failures give null.
    /// </summary>
    internal ChartSaveItem LoadChart(byte[] buffer)
    {
      ChartSaveItem chartToLoad;
      try
      {
        chartToLoad = ByteDeserialize(typeof(ChartSaveItem), buffer, BaseStyleSetting.KnownTypes) as ChartSaveItem;
      }
      catch (Exception exception)
      {
        return null;
      }
      return chartToLoad;
    }

    /// <summary>
    /// After loading, the shift is computed as the app zone base offset minus the chart's saved
    /// zone offset. For example, an app zone of UTC+0 and a chart saved in Eastern at -5h gives
    /// +5h. A chart with no stored zone falls back to the app zone, for a shift of zero, after a
    /// warning dialog.
    /// </summary>
    internal ChartSaveItem LoadChart(string chart)
    {
      ChartSaveItem chartToLoad;
      try
      {
        chartToLoad = XmlDeserialize(typeof(ChartSaveItem), chart, BaseStyleSetting.KnownTypes) as ChartSaveItem;
      }
      catch (Exception exception)
      {
        Logger.Warn("Failed to load chart: " + exception);
        return null;
      }

      _appTimeZone = this.TimeZone;
      try
      {
        _newTimeZone = TimeZoneInfo.FromSerializedString(chartToLoad.chartTimeZoneInfo);
      }
      catch (Exception exception)
      {
        Logger.Warn("Chart had no chartTimeZoneInfo: " + exception);
        System.Windows.MessageBox.Show("Chart had no chartTimeZoneInfo. TimeZone set to local. This may result in misplaced objects.", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        _newTimeZone = _appTimeZone;
      }

      _deltaTime = (_appTimeZone.BaseUtcOffset - _newTimeZone.BaseUtcOffset);

      return chartToLoad;
    }

    /// <summary>
    /// Blank names count as success and do nothing. File.Move throws when the target name already
    /// exists, which is reported as a failed rename.
    /// </summary>
    internal Result RenameChart(string oldName, string newName)
    {
      if (string.IsNullOrWhiteSpace(oldName) || string.IsNullOrWhiteSpace(newName))
      {
        Logger.Warn("RenameChart: empty chart name in parameters");
        return Result.True;
      }

      try
      {
        File.Move(Path.Combine(ChartsDirectory, oldName + ChartExtenstion), Path.Combine(ChartsDirectory, newName + ChartExtenstion));
      }
      catch (Exception exception)
      {
        Logger.Warn("Failed to delete: " + exception);
        return Result.False("Failed to rename ");
      }

      return Result.True;
    }

    /// <summary>
    /// Blank names count as success. File.Delete does not throw for a missing file, so deleting an
    /// absent chart also succeeds.
    /// </summary>
    internal Result DeleteChart(string chart)
    {
      if (string.IsNullOrWhiteSpace(chart))
      {
        Logger.Warn("DeleteChart: empty chart name in parameters");
        return Result.True;
      }

      try
      {
        File.Delete(Path.Combine(ChartsDirectory, chart + ChartExtenstion));
      }
      catch (Exception exception)
      {
        Logger.Warn("Failed to delete chart: " + exception);
        return Result.False("Failed to delete chart");
      }

      return Result.True;
    }

    #endregion Charts

    #region ATS

    /// <summary>
    /// Returns the trading system file names without extension, read fresh from disk on every call.
    /// Errors give an empty list.
    /// </summary>
    List<string> LoadTradingSystems()
    {
      try
      {
        return Directory.GetFiles(TradingSystemsDirectory, "*" + TradingSystemExtension).Select(Path.GetFileNameWithoutExtension).ToList();
      }
      catch (Exception exception)
      {
        Logger.Error("LoadATS: failed to load ats: " + exception);
        return new List<string>();
      }
    }

    List<string> LoadTradingScripts()
    {
      try
      {
        return Directory.GetFiles(TradingScriptsDirectory, "*" + TradingScriptExtension).Select(Path.GetFileNameWithoutExtension).ToList();
      }
      catch (Exception exception)
      {
        Logger.Error("LoadATS scripts: failed to load scripts: " + exception);
        return new List<string>();
      }
    }

    /// <summary>
    /// Each access rescans the directory, so the list reflects files added or removed outside this
    /// class.
    /// </summary>
    internal List<string> TradingSystemsList
    {
      get { return LoadTradingSystems(); }
    }

    internal List<string> TradingScriptsList
    {
      get { return LoadTradingScripts(); }
    }

    /// <summary>
    /// Works on a clone, so the caller's alert scripts and passwords stay plain text. Scripts and
    /// non-null passwords are stored Base64 encoded, and the XML is returned as an Encoding.Default
    /// string, empty on failure.
    /// </summary>
    internal string SaveCloudTradingSystem(ATSSystem system)
    {
      system = system.Clone();
      foreach (AutoTradingAlert alert in system.AlertsList)
      {
        alert.Script = EncodeTo64(alert.Script);
        if (alert.Password != null)
          alert.Password = EncodeTo64(alert.Password);
      }


      try
      {
        return Encoding.Default.GetString(ByteSerialize(typeof(ATSSystem), system, TradingSystemExtraTypes));
      }
      catch (Exception exception)
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// Same encoding as the cloud variant, but written as a DES-encrypted file named after the
    /// system. It overwrites any file with that name without asking.
    /// </summary>
    internal Result SaveTradingSystem(ATSSystem system)
    {
      system = system.Clone();
      foreach (AutoTradingAlert alert in system.AlertsList)
      {
        alert.Script = EncodeTo64(alert.Script);
        if (alert.Password != null)
          alert.Password = EncodeTo64(alert.Password);
      }

      string file = Path.Combine(TradingSystemsDirectory, system.Name + TradingSystemExtension);

      try
      {
        XmlSecureSerialize(typeof(ATSSystem), file, system, DX_KEY, TradingSystemExtraTypes);
      }
      catch (Exception exception)
      {
        Logger.Error("Failed to save auto trading system : " + exception);
        return Result.False(exception.Message);
      }

      LoadTradingSystems();

      return Result.True;
    }


    /// <summary>
    /// Returns the serialized XML of obj as an Encoding.Default string, or an empty string on
    /// failure.
    /// </summary>
    internal string SaveCloudTradeScript(AutoTradingAlert obj, string name)
    {
      var cloneObj = obj.Clone();
      cloneObj.Script = EncodeTo64(cloneObj.Script);

      if (cloneObj.Password != null)
        cloneObj.Password = EncodeTo64(cloneObj.Password);

      try
      {
        return Encoding.Default.GetString(ByteSerialize(typeof(AutoTradingAlert), obj, TradingSystemExtraTypes));
      }
      catch (Exception exception)
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// Stores a Base64-encoded clone, encrypted, under the given name. When the file exists, any
    /// answer other than Yes in the dialog, including Cancel, aborts with a false Result.
    /// </summary>
    internal Result SaveTradingScript(AutoTradingAlert obj, string name)
    {
      var cloneObj = obj.Clone();
      cloneObj.Script = EncodeTo64(cloneObj.Script);

      if (cloneObj.Password != null)
        cloneObj.Password = EncodeTo64(cloneObj.Password);

      string file = Path.Combine(TradingScriptsDirectory, name + TradingScriptExtension);

      if (File.Exists(file))
      {
        var result = System.Windows.MessageBox.Show("Script with same name is already exist. Do you want to replace it?", "Question", System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Question);
        if (result != System.Windows.MessageBoxResult.Yes)
          return (Result)false;
      }

      try
      {
        XmlSecureSerialize(typeof(AutoTradingAlert), file, cloneObj, DX_KEY, TradingSystemExtraTypes);
      }
      catch (Exception exception)
      {
        Logger.Error("Failed to save auto trading script : " + exception);
        return Result.False(exception.Message);
      }

      LoadTradingScripts();

      return Result.True;
    }

    /// <summary>
    /// Reverses SaveCloudTradingSystem. A buffer that does not parse, or any alert whose script or
    /// password is not valid Base64, gives null for the whole system.
    /// </summary>
    internal ATSSystem LoadCloudTS(byte[] buffer)
    {
      ATSSystem tradingSystem = null;
      try
      {
        tradingSystem = ByteDeserialize(typeof(ATSSystem), buffer, TradingSystemExtraTypes) as ATSSystem;

      }
      catch (Exception exception)
      {
        return null;
      }

      if (tradingSystem == null)
      {
        return null;
      }

      foreach (AutoTradingAlert alert in tradingSystem.AlertsList)
      {
        try
        {
          alert.Script = DecodeFrom64(alert.Script);
          if (alert.Password != null)
            alert.Password = DecodeFrom64(alert.Password);
        }
        catch (Exception exception)
        {
          Logger.Error(exception);
          return null;
        }
      }
      return tradingSystem;
    }

    /// <summary>
    /// Reads the encrypted format first. If that throws, the file is read as plain XML and decoded
    /// the same way. Any decode failure returns null. With isFullPath set, name is used as the path
    /// unchanged, without adding the folder or extension.
    /// </summary>
    internal ATSSystem LoadTradingSystem(string name, bool isFullPath = false)
    {
      var file = name;
      if (!isFullPath)
        file = Path.Combine(TradingSystemsDirectory, name + TradingSystemExtension);

      ATSSystem tradingSystem = null;
      try
      {
        tradingSystem = XmlSecureDeserialize(typeof(ATSSystem), file, DX_KEY, TradingSystemExtraTypes) as ATSSystem;

      }
      catch (Exception exception)
      {
        try
        {
          tradingSystem = XmlDeserialize(typeof(ATSSystem), file, TradingSystemExtraTypes) as ATSSystem;
          if (tradingSystem == null)
            return null;
          foreach (AutoTradingAlert alert in tradingSystem.AlertsList)
          {
            try
            {
              alert.Script = DecodeFrom64(alert.Script);
              if (alert.Password != null)
                alert.Password = DecodeFrom64(alert.Password);
            }
            catch (Exception decodeException)
            {
              Logger.Error(decodeException);
              return null;
            }
          }
          return tradingSystem;

        }
        catch (Exception)
        {
          Logger.Error("Failed to load auto trading system : " + exception);
          return null;
        }
      }

      if (tradingSystem == null)
      {
        return null;
      }

      foreach (AutoTradingAlert alert in tradingSystem.AlertsList)
      {
        try
        {
          alert.Script = DecodeFrom64(alert.Script);
          if (alert.Password != null)
            alert.Password = DecodeFrom64(alert.Password);
        }
        catch (Exception exception)
        {
          Logger.Error(exception);
          return null;
        }
      }

      return tradingSystem;
    }

    /// <summary>
    /// Returns the script as deserialized. It does no Base64 decoding of Script or Password, unlike
    /// LoadCloudTS.
    /// </summary>
    internal AutoTradingAlert LoadCloudScript(byte[] data)
    {
      AutoTradingAlert alert = null;
      try
      {
        alert = ByteDeserialize(typeof(AutoTradingAlert), data, TradingSystemExtraTypes) as AutoTradingAlert;
      }
      catch (Exception exception)
      {
        return null;
      }

      if (alert == null) return null;
      return alert;
    }

    /// <summary>
    /// Only the encrypted format is accepted, with no plain XML fallback as in LoadTradingSystem.
    /// Script and password are then Base64 decoded, and a decode failure returns null.
    /// </summary>
    internal AutoTradingAlert LoadTradingScript(string name)
    {
      var file = Path.Combine(TradingScriptsDirectory, name + TradingScriptExtension);
      AutoTradingAlert alert = null;
      try
      {
        alert = XmlSecureDeserialize(typeof(AutoTradingAlert), file, DX_KEY, TradingSystemExtraTypes) as AutoTradingAlert;

      }
      catch (Exception exception)
      {
        Logger.Error("Failed to load auto trading script : " + exception);
        return null;
      }

      if (alert == null) return null;
      try
      {


        alert.Script = DecodeFrom64(alert.Script);
        if (alert.Password != null)
          alert.Password = DecodeFrom64(alert.Password);

      }
      catch (Exception exception)
      {
        Logger.Error(exception);
        return null;
      }
      return alert;
    }

    /// <summary>
    /// True when no trading system file with this name exists, meaning the name is free.
    /// </summary>
    internal bool TradingSystemNameChecker(string name)
    {
      return !File.Exists(Path.Combine(TradingSystemsDirectory, name + TradingSystemExtension));
    }

    internal bool TradingScriptNameChecker(string name)
    {
      return !File.Exists(Path.Combine(TradingScriptsDirectory, name + TradingScriptExtension));
    }

    /// <summary>
    /// Blank names give a false Result. Deleting an absent file still succeeds, because File.Delete
    /// ignores missing files.
    /// </summary>
    internal Result DeleteTradingSystem(string name)
    {
      if (string.IsNullOrWhiteSpace(name))
      {
        Logger.Warn("name Is NullOrWhiteSpace");
        return (Result)false;
      }

      try
      {
        File.Delete(Path.Combine(TradingSystemsDirectory, name + TradingSystemExtension));
      }
      catch (Exception exception)
      {
        Logger.Warn("Failed to delete ats: " + exception);
        return Result.False("Failed to delete ats");
      }
      LoadTradingSystems();
      return Result.True;
    }

    internal Result DeleteTradingScript(string name)
    {
      if (string.IsNullOrWhiteSpace(name))
      {
        Logger.Warn("Name Is NullOrWhiteSpace");
        return (Result)false;
      }

      try
      {

        File.Delete(Path.Combine(TradingScriptsDirectory, name + TradingScriptExtension));
      }
      catch (Exception exception)
      {
        Logger.Warn("Failed to delete ats script: " + exception);
        return Result.False("Failed to delete ats script");
      }

      LoadTradingScripts();
      return Result.True;
    }

    /// <summary>
    /// Blank names count as success. A target name that already exists makes File.Move throw, and
    /// the result is a false Result.
    /// </summary>
    internal Result RenameTradingSystem(string oldName, string newName)
    {
      if (string.IsNullOrWhiteSpace(oldName) || string.IsNullOrWhiteSpace(newName))
      {
        Logger.Warn("empty template name in parameters");
        return Result.True;
      }

      try
      {
        File.Move(Path.Combine(TradingSystemsDirectory, oldName + TradingSystemExtension), Path.Combine(TradingSystemsDirectory, newName + TradingSystemExtension));
      }
      catch (Exception exception)
      {
        Logger.Warn("Failed to rename trading system: " + exception);
        return Result.False("Failed to rename trading system");
      }

      LoadTradingSystems();
      return Result.True;
    }

    internal Result RenameTradingScript(string oldName, string newName)
    {
      if (string.IsNullOrWhiteSpace(oldName) || string.IsNullOrWhiteSpace(newName))
      {
        Logger.Warn("Empty script template name in parameters");
        return Result.True;
      }

      try
      {
        File.Move(Path.Combine(TradingScriptsDirectory, oldName + TradingScriptExtension), Path.Combine(TradingScriptsDirectory, newName + TradingScriptExtension));
      }
      catch (Exception exception)
      {
        Logger.Warn("Failed to rename trading script: " + exception);
        return Result.False("Failed to rename trading script");
      }

      LoadTradingScripts();
      return Result.True;
    }

    /// <summary>
    /// The handler is added each time, so subscribing the same chart twice makes TsOnOnAlert run
    /// twice per alert. Calls must be paired with UnsubscribeFromAlerts.
    /// </summary>
    public void SubscribeToAlerts(ucChart chart)
    {
      chart.AtsSystem.OnAlert += this.TsOnOnAlert;

      if (ATSAdded != null)
        ATSAdded(this, new EventArgs<ucChart>(chart));
    }

    public void UnsubscribeFromAlerts(ucChart chart)
    {
      chart.AtsSystem.OnAlert -= this.TsOnOnAlert;

      if (ATSRemoved != null)
        ATSRemoved(this, new EventArgs<ucChart>(chart));
    }

    public event EventHandler<TradingAlertEventArgs> TSOnAlert;

    /// <summary>
    /// An open-order alert whose symbol, after mapping to broker format, is not tradable on a
    /// connected broker is downgraded to Visual, meaning notify only, whatever execution type was
    /// requested. Otherwise the execution type picks the handler. Unknown types do nothing.
    /// </summary>
    private void TsOnOnAlert(object sender, TradingAlertEventArgs args)
    {
      AutoTradingAlert alert = args.AutoTradingAlert;
      var actionOpenOrder = alert.TradingAction as OpenOrderAction;
      ATSSystem system = sender as ATSSystem;

      if (actionOpenOrder != null)
      {
        if (this.Broker.CurrentBroker.IsConnected)
        {
          var symbol = actionOpenOrder.Order.Symbol;
          var symbolConverted = this.SymbolToBrokerFormat(symbol);

          if (!this.Broker.CurrentBroker.AllowedSymbols.Contains(symbolConverted))
          {
            ExecuteVisualTradingAction(alert, system, args.Description);
            return;
          }
        }
      }

      switch (args.ExecutionType)
      {
        case EExecutionType.Manual:
          ExecuteManualTradingAction(alert, system, args.Description);
          break;

        case EExecutionType.Visual:
          ExecuteVisualTradingAction(alert, system, args.Description);
          break;

        case EExecutionType.Auto:
          ExecuteAutoTradingAction(alert, system, args.Description);
          break;

        case EExecutionType.Background:
          ExecuteBackgroundTradingAction(alert, system, args.Description);
          break;
      }
    }

    /// <summary>
    /// Listeners are told first, then the action runs immediately without confirmation.
    /// </summary>
    private void ExecuteAutoTradingAction(AutoTradingAlert alert, ATSSystem system, string desc)
    {
      if (TSOnAlert != null)
        TSOnAlert(this, new TradingAlertEventArgs(alert, system, EExecutionType.Auto, desc, "Auto Alert triggered!"));

      alert.ExecuteTradingAction();
    }

    /// <summary>
    /// Same as the Auto path apart from the execution type and text carried in the event.
    /// </summary>
    private void ExecuteBackgroundTradingAction(AutoTradingAlert alert, ATSSystem system, string desc)
    {
      if (TSOnAlert != null)
        TSOnAlert(this, new TradingAlertEventArgs(alert, system, EExecutionType.Background, desc, "Background Alert triggered!"));

      alert.ExecuteTradingAction();
    }

    /// <summary>
    /// Queues the alert for user confirmation. Duplicates are prevented by checking Equals under a
    /// lock on the confirmations collection, so an alert that fires repeatedly is listed once.
    /// </summary>
    private void ExecuteManualTradingAction(AutoTradingAlert alert, ATSSystem system, string desc)
    {
      var confirmations = this.MainWindow.AtsConfirmation.Confirmations;
      lock (confirmations)
      {
        bool contains = confirmations.Any(o => o.Alert.Equals(alert));

        if (!contains)
        {
          confirmations.Add(new ConfirmationViewModel
             {
               Alert = alert,
               Action = alert.TradingAction,
               DateTime = DateTime.Now,
               ActionDescription = desc,
             });
        }
      }
    }

    /// <summary>
    /// Only notifies listeners. No trading action is executed.
    /// </summary>
    private void ExecuteVisualTradingAction(AutoTradingAlert alert, ATSSystem system, string desc)
    {
      if (TSOnAlert != null)
        TSOnAlert(this, new TradingAlertEventArgs(alert, system, EExecutionType.Visual, desc, "Visual Alert triggered!"));
   }

    /// <summary>
    /// Returns the feed's spelling of a symbol that AreSymbolsEqual matches, or the input unchanged
    /// when the feed has no match.
    /// </summary>
    internal string SymbolToDataFeedFormat(string symbol)
    {
      var s = this.DataManager.MainSymbols.ToList().FirstOrDefault(p => p.Name.AreSymbolsEqual(symbol));
      if (s == null || string.IsNullOrEmpty(s.Name))
        return symbol;
      return s.Name;
    }

    /// <summary>
    /// When several broker symbols match, one containing "PRO" after its first character is
    /// preferred. For example, between "EURUSD" and "EURUSDpro", upper-casing gives "EURUSDPRO"
    /// with the index at 6, which is greater than 0, so "EURUSDpro" is chosen. If none contains it,
    /// the first match is used. With no match, the input is returned.
    /// </summary>
    internal string SymbolToBrokerFormat(string symbol)
    {
      var res = this.Broker.CurrentBroker.AllowedSymbols.Where(p => p.AreSymbolsEqual(symbol)).ToList();


      if (res.Count > 1)
      {
        foreach (string s in res)
        {
          if (s.ToUpper().IndexOf("PRO") > 0)
            return s;
        }

        return res[0];
      }

      if (res.Count == 1)
        return res[0];

      return symbol;
    }

    #endregion ATS

    /// <summary>
    /// Despite its name, fills an Excel workbook through COM interop, with row i in Excel row i+1,
    /// and then hands the visible window to the user. Keys 0 to Count-1 must all exist in data, or
    /// the lookup throws and the error is returned in the Result.
    /// </summary>
    internal Result SaveCSV(Dictionary<int, List<string>> data, string name, IProgressWorker progress)
    {
      try
      {
        progress.SetAdditionalInfo("XML generating...");

        var exl = new Application() { Visible = false };
        var wrkbks = (Workbook)(exl.Workbooks.Add());
        var wrksht = (_Worksheet)(wrkbks.ActiveSheet);
        var sBuilder = new StringBuilder(name);
        foreach (char invalidPathChar in Path.GetInvalidPathChars())
        {
          sBuilder.Replace(invalidPathChar, '_');
        }
        // Invalid path characters become underscores and the name is cut to 30 characters before
        // it becomes the sheet name.
        if (sBuilder.Length > 30)
        {
          sBuilder.Remove(30, sBuilder.Length - 30);
        }

        wrksht.Name = sBuilder.ToString();

        for (int i = 0; i < data.Count; i++)
        {
          // A stop request returns success while Excel is still hidden with the partly filled
          // sheet.
          if (progress.IsStopped)
            return Result.True;

          var row = data[i].ToArray();
          for (int j = 0; j < row.Length; j++)
          {
            wrksht.Cells[i + 1, j + 1] = row[j];
          }
          // Progress is the share of rows written. At row 50 of 200 it reports 25.
          progress.SetProgress((int)(i / (double)data.Count * 100));
          progress.SetAdditionalInfo(string.Format("XML rows generated {0}/{1}", i, data.Count));
        }


        exl.Visible = true;
        exl.UserControl = true;
      }
      catch (Exception exception)
      {
        return new Result() { Error = exception.Message, Status = false };
      }


      return Result.True;
    }

    /// <summary>
    /// Persists only the zone Id. LoadTimeZone resolves it back through FindSystemTimeZoneById.
    /// </summary>
    void SaveTimeZone()
    {
      if (TimeZone != null)
      {
        Properties.Settings.Default.TimeZoneId = TimeZone.Id;
        Properties.Settings.Default.Save();
      }
    }

    /// <summary>
    /// An id that is missing or no longer resolves is logged. The zone then falls back to Eastern,
    /// so TimeZone is never null after the constructor.
    /// </summary>
    internal void LoadTimeZone()
    {
      try
      {
        string lastTimeZone = Properties.Settings.Default.TimeZoneId;

        if (!string.IsNullOrEmpty(lastTimeZone))
        {
          TimeZoneInfo timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(lastTimeZone);
          TimeZone = timeZoneInfo;
        }
      }
      catch (Exception exception)
      {
        Logger.Error("Failed to load Time Zone settings: " + exception);
      }

      if (TimeZone == null)
        TimeZone = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
    }

    /// <summary>
    /// Treats the input as wall-clock time in the selected zone. Under TimeZoneInfo rules, a
    /// Local-kind value with a non-local zone, or a time skipped by a daylight-saving jump, throws
    /// ArgumentException.
    /// </summary>
    internal DateTime ConvertFromSelectedTimeZoneToUtcDate(DateTime dateTime)
    {
      return TimeZoneInfo.ConvertTimeToUtc(dateTime, TimeZone);
    }

    #region Short cuts

    /// <summary>
    /// Rejects negative enum values, thickness below 1 and empty names by returning null, and
    /// returns null when any step throws. LoadSettings filters those nulls out.
    /// </summary>
    private DrawingTemplate ToDrawingTemplate(DrawingStyleSaveItem saveItem)
    {
      try
      {
        if (saveItem.ObjectType < 0 || saveItem.LinePattern < 0 || saveItem.Thickness < 1 || string.IsNullOrEmpty(saveItem.Name))
          return null;

        return new DrawingTemplate
        {
          Name = saveItem.Name,
          Color = saveItem.Color,
          StudyType = (LineStudy.StudyTypeEnum)saveItem.ObjectType,
          LinePattern = (LinePattern)saveItem.LinePattern,
          Thickness = saveItem.Thickness
        };
      }
      catch (Exception exception)
      {
        return null;
      }
    }

    /// <summary>
    /// Inverse of ToDrawingTemplate. The enums are stored as ints so the settings file stays plain
    /// numbers.
    /// </summary>
    private DrawingStyleSaveItem ToDrawingStyleSaveItem(DrawingTemplate template)
    {
      return new DrawingStyleSaveItem
      {
        Name = template.Name,
        Color = template.Color,
        Thickness = template.Thickness,
        LinePattern = (int)template.LinePattern,
        ObjectType = (int)template.StudyType
      };
    }

    #endregion

    #region Checker

    /// <summary>
    /// Recognises trading-system indicator names by their "ATS_" or ATSLivePrefix prefix. The
    /// comparison uses the current culture.
    /// </summary>
    internal bool IsATSIndicator(string name)
    {
      return name.StartsWith("ATS_") || name.StartsWith(ATSLivePrefix);
    }

    /// <summary>
    /// A system that cannot be loaded is reported as locked, and so is one with a non-empty
    /// password.
    /// </summary>
    internal bool IsATSLocked(string name)
    {
      var ts = LoadTradingSystem(name);
      if (ts == null)
        return true;

      return !string.IsNullOrEmpty(ts.Password);
    }

    /// <summary>
    /// Locked if the system is unreadable or protected as a whole. Otherwise the first alert whose
    /// name matches exactly decides. An unknown alert name is treated as locked.
    /// </summary>
    internal bool IsATSAlertLocked(string tsName, string alertName)
    {
      var ts = LoadTradingSystem(tsName);
      if (ts == null)
        return true;

      if (!string.IsNullOrEmpty(ts.Password))
        return true;

      foreach (var alert in ts.AlertsList)
      {
        if (alert.AlertName.Equals(alertName))
        {
          return !string.IsNullOrEmpty(alert.Password);
        }
      }

      return true;
    }

    /// <summary>
    /// Encodes the UTF-16LE bytes. For example, "A" becomes bytes 41 00, which encode as "QQA=".
    /// DecodeFrom64 must use the same encoding. Null input throws.
    /// </summary>
    public static string EncodeTo64(string toEncode)
    {
      return Convert.ToBase64String(Encoding.Unicode.GetBytes(toEncode));
    }
    /// <summary>
    /// Invalid Base64 throws FormatException. Callers here catch it and treat the item as
    /// unreadable.
    /// </summary>
    public static string DecodeFrom64(string encodedData)
    {
      byte[] encodedDataAsBytes = Convert.FromBase64String(encodedData);
      return Encoding.Unicode.GetString(encodedDataAsBytes);
    }

    #endregion Checker

    /// <summary>
    /// The current shortcut scheme and drawing templates are copied into GeneralSettingsManager
    /// before it is saved, so they reach the settings file. Failures in those two steps are
    /// skipped. The saves below assume DataManagersInitialized has run, because
    /// SmartFibsTradingManager is null until then. The data manager is disposed and the server
    /// connector logged out last.
    /// </summary>
    public void ShutDown()
    {
      try
      {
        var scheme = ShortCutManager.GetCurrentScheme();
        GeneralSettingsManager.ShortCuts.Clear();
        foreach (ShortCutDefinition shortCut in scheme)
        {
          GeneralSettingsManager.ShortCuts.Add(new ShortCut
          {
            Key = shortCut.Key,
            Mod = shortCut.Modifier,
            Action = shortCut.Action,
            IsEnabled = shortCut.IsEnabled
          });
        }
      }
      catch
      {
        //skip
      }


      try
      {
        if (DrawingTemplateManager != null)
        {
          var templates = DrawingTemplateManager.GetTemplates().Select(ToDrawingStyleSaveItem).Where(p => p != null).ToList();
          GeneralSettingsManager.DrawingStyle.Clear();
          GeneralSettingsManager.DrawingStyle.AddRange(templates);
        }
      }
      catch
      {
        //skip
      }


      OrderInfoManager.SaveOrdersInfo();

      SymbolLotsQuantityKeeper.GInstance.Save();
      ((ISettingsManager)GeneralSettingsManager).SaveSettings();
      ((ISettingsManager)ApplicationSettingsManager).SaveSettings();
      ((ISettingsManager)NewsManager).SaveSettings();
      ((ISettingsManager)BackTestSettingsManager).SaveSettings();
      ((ISettingsManager)WorkspaceManager).SaveSettings();
      ((ISettingsManager)SmartFibsTradingManager).SaveSettings();
      ((ISettingsManager)EconomicCalendarManager).SaveSettings();
      SaveTimeZone();
      if (this.DataManager != null)
      {
        DataManager.Dispose();
      }

      Connector.Logout();
    }

    /// <summary>
    /// An exception, when given, also goes to the log. Entries are stamped in the selected zone. At
    /// 1000 entries the oldest is removed before the new one is added, so the journal stays a
    /// rolling window.
    /// </summary>
    internal void AddItemToJournal(string title, string msg, Exception ex = null)
    {
      if (ex != null)
        Logger.Error(string.Format("{0}, {1} : {2}", title, msg, ex));

      lock (_lockJournal)
      {
        if (JournalItems.Count >= 1000)
          JournalItems.RemoveAt(0);

        JournalItems.Add(new Journal.JournalItem(title, msg, TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZone)));
      }
    }

    /// <summary>
    /// Takes the same lock as AddItemToJournal, so a clear cannot interleave with an add.
    /// </summary>
    internal void ClearJournal()
    {
      lock (_lockJournal)
      {
        JournalItems.Clear();
      }
    }

    private readonly object _lockJournal = new object();

    /// <summary>
    /// Converts existing entries from the old zone to the new one, keeping them consistent with
    /// newly added entries. The TimeZone setter calls it before storing the new zone.
    /// </summary>
    private void JournalChangeTimeZone(TimeZoneInfo from, TimeZoneInfo to)
    {
      lock (_lockJournal)
      {
        foreach (var journalItem in JournalItems)
        {
          journalItem.Date = TimeZoneInfo.ConvertTime(journalItem.Date, from, to);
        }
      }
    }

    /// <summary>
    /// Snapshots the current workspace charts before freezing them. MeltCharts reverses this.
    /// </summary>
    public void FreezeCharts()
    {
      foreach (ucChart chart in MainWindow.CurrentWspCharts.ToList())
      {
        chart.Freeze();
      }
    }

    public void MeltCharts()
    {
      foreach (ucChart chart in MainWindow.CurrentWspCharts.ToList())
      {
        chart.Melt();
      }
    }

    /// <summary>
    /// Must run once DataManager is set. It gives the demo broker the feeds, aligns the broker
    /// zone, creates the order-management managers, loads the Fibonacci trading settings, and
    /// starts secure SL/TP only when enabled in the general settings.
    /// </summary>
    public void DataManagersInitialized()
    {
      this.Broker.InitializeDemoBroker(this.DataManager.GetFeed(), this.DataManager.GetAdditionalFeed());
      this.Broker.CurrentBroker.TimeZone = TimeZone;
      OCOManager = new OCOManager(this.Broker);
      MultyTargetsManager = new MultyTargetsManager(this.Broker);
      TrailingManager = new TrailingManager(this.Broker);

      OrderInfoManager.SetBroker(this.Broker);

      SmartFibsTradingManager = new SmartFibsTradingManager(this.DataManager, this.Broker, SettingsDirectory);
      ((ISettingsManager)SmartFibsTradingManager).LoadSettings();

      GridTradingManager = new GridTrading.GridTradingManager(this.DataManager, this.Broker);

      SecuteSLTPManager = new SecuteSLTPManager(this.DataManager.GetFeed(), this.Broker);
      SecuteSLTPManager.JournalEvent += SecuteSltpManagerOnJournalEvent;
      if (GeneralSettingsManager.UseSecureSLTP)
        SecuteSLTPManager.Start();

      Connector.JournalEvent += ConnectorOnJournalEvent;
    }

    private void ConnectorOnJournalEvent(object sender, BrokerJournalEventArgs args)
    {
      AddItemToJournal("Backoffice connector", args.Msg, args.Exception);
    }

    private void SecuteSltpManagerOnJournalEvent(object sender, BrokerJournalEventArgs args)
    {
      AddItemToJournal("Secure SL/TP", args.Msg, args.Exception);
    }

    /// <summary>
    /// Picks the local target path from the URL's extension. If several checks match, the later one
    /// wins. Names are confined to their folder by CombineWithinDirectory. An item whose path is
    /// rejected, or that repeats an existing key, is logged and left out. An unrecognised extension
    /// maps to an empty path, so only the first such item is kept.
    /// </summary>
    public Dictionary<string, DownloadItem> CreateDownloadItems(List<DownloadItem> items)
    {
      var res = new Dictionary<string, DownloadItem>();

      foreach (DownloadItem item in items)
      {
        try
        {
          string path = "";

          if (item.URL.EndsWith(WorkspaceSettingsManager.WorkspaceExtension, StringComparison.InvariantCultureIgnoreCase))
            path = CombineWithinDirectory(WorkspaceDirectory, item.Name + WorkspaceSettingsManager.WorkspaceExtension);

          if (item.URL.EndsWith(TradingSystemExtension, StringComparison.InvariantCultureIgnoreCase))
            path = CombineWithinDirectory(TradingSystemsDirectory, item.Name + TradingSystemExtension);

          if (item.URL.EndsWith(TradingScriptExtension, StringComparison.InvariantCultureIgnoreCase))
            path = CombineWithinDirectory(TradingScriptsDirectory, item.Name + TradingScriptExtension);

          if (item.URL.EndsWith(CustomIndicatorExtension, StringComparison.InvariantCultureIgnoreCase))
            path = CombineWithinDirectory(CustomIndicatorsDirectory.ToString(), item.Name + CustomIndicatorExtension);

          if (item.URL.EndsWith(ChartExtenstion, StringComparison.InvariantCultureIgnoreCase))
            path = CombineWithinDirectory(ChartsDirectory, item.Name + ChartExtenstion);

          if (item.URL.EndsWith(TemplateExtension, StringComparison.InvariantCultureIgnoreCase))
          {
            // The call only validates the name against the templates folder. The returned path
            // comes from the NDepend path API instead.
            CombineWithinDirectory(ChartTemplateDirectory.ToString(), item.Name + TemplateExtension);
            path = ChartTemplateDirectory.GetChildFileWithName(item.Name + TemplateExtension).ToString();
          }

          res.Add(path, item);
        }
        catch (Exception exception)
        {
          Logger.Error(exception);
        }
      }
      return res;
    }

    /// <summary>
    /// Resolves the combined path and requires it to stay under the base folder. For example, base
    /// "C:\A" with "..\B.ats" resolves to "C:\B.ats", which does not start with "C:\A\", so an
    /// ArgumentException is thrown. The separator is appended so that a sibling such as "C:\AB"
    /// does not pass the prefix test.
    /// </summary>
    private static string CombineWithinDirectory(string baseDirectory, string fileName)
    {
      string path = Path.Combine(baseDirectory, fileName);
      string basePath = Path.GetFullPath(baseDirectory);
      if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
        basePath += Path.DirectorySeparatorChar;
      if (!Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
        throw new ArgumentException("Invalid file name: " + fileName);
      return path;
    }

    /// <summary>
    /// Returns an empty string on success and the exception message on failure, so callers test for
    /// an empty string.
    /// </summary>
    public string DownloadFiles(string path, DownloadItem downloadItem)
    {
      try
      {
        using (var client = new WebClient())
        {
          client.DownloadFile(downloadItem.URL, path);
        }
      }
      catch (Exception ex)
      {
        Logger.Error(ex);
        return ex.Message;
      }
      return string.Empty;
    }

    /// <summary>
    /// Asks every open chart whether it uses the named trading system.
    /// </summary>
    public bool IsATSInUse(string name)
    {
      return MainWindow.AllCharts.Any(p => p.IsATSInUse(name));
    }

    /// <summary>
    /// True for Windows major version 5 or lower.
    /// </summary>
    public static bool IsWinXP()
    {
      return Environment.OSVersion.Version.Major <= 5;
    }

    /// <summary>
    /// Resets some managers in place and replaces others with new instances. The replaced instances
    /// start from defaults and have not read their files, and any references held elsewhere still
    /// point to the old objects.
    /// </summary>
    public void ResetToDefault()
    {
      ShortCutManager.SetScheme(ShortCutHelper.DefaultScheme.Select(p => p.Clone()).ToList());
      ChartSettingsManager.Reset();
      DefaultTemplateManager.Reset();
      BackTestSettingsManager.Reset();
      ScannerSettingsManager = new ScannerSettingsManager(SettingsDirectory);
      NewsManager = new NewsManager(this, SettingsDirectory);
      MarketRatesManager = new MarketRatesManager(SettingsDirectory, this);
      GeneralSettingsManager = new GeneralSettings(SettingsDirectory);
    }

    /// <summary>
    /// Searches the charts on the UI thread, using a synchronous Invoke when called from elsewhere,
    /// so the result is ready on return. It returns null when no chart holds the alert.
    /// </summary>
    public ucChart GetChartContainerForAlert(Alert alert)
    {
      ucChart chart = null;
      if (MainWindow.Dispatcher.CheckAccess())
      {
        chart = GlobalCore.MainWindow.AllCharts.ToList().FirstOrDefault(p => p.ContainAlert(alert));
      }
      else
      {
        MainWindow.Dispatcher.Invoke(new System.Action(() =>
        {
          chart = GlobalCore.MainWindow.AllCharts.ToList().FirstOrDefault(p => p.ContainAlert(alert));
        }));
      }
      return chart;
    }
  }
}
