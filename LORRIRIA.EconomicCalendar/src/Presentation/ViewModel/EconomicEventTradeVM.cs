/*
 * Backs a dialog that sets up an automatic trade or alert on an upcoming economic calendar event,
 * and that also shows a past event order read-only. The constructors copy the event, the order
 * info and the comparison settings into bindable properties. CompareToChanged then picks the
 * wording for the red and green buttons from two inputs: the comparison mode (historical extremes
 * or manual bounds) and a direction flag derived from InvertLogic and from whether the event's
 * currency leads the symbol. Commands open the history, manual-bound and alert dialogs, or toggle
 * inline editing of the bounds, and each path refreshes Lowest, Highest and the button texts. OK
 * validates the form and runs the close action given to SetOKCommand, and reading EventTrade
 * writes the edited values back into the shared trade object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using LORRIRIA.EconomicCalendar.Presentation.View;
using LORRIRIA.EconomicCalendar.Presentation.ViewModel;
using LORRIRIA.EconomicCalendar.Presentation.ViewModel.Command;
using LORRIRIA.EconomicCalendar.TradingDataModel;
using LORRIRIA.Interfaces;
using LORRIRIA.Interfaces.EconomicCalendar;
using ETrailingType = LORRIRIA.Interfaces.ETrailingType;

namespace LORRIRIA.EconomicCalendar.Presentation.ViewModel
{
    /// <summary>
    /// Two construction modes share this class: the editable one works on _eventTrade and the
    /// read-only one on _eventTradeHistorical. Most methods read _eventTrade, which the historical
    /// constructor leaves null, so that constructor avoids the setters that would reach those
    /// methods.
    /// </summary>
    public class EconomicEventTradeVM : ViewModelBase, INotifyPropertyChanged
    {
        #region Members

        /// <summary>
        /// Taken from the manager's shared instance when the object is created; it is used just
        /// once, to request event history when the trade has none loaded.
        /// </summary>
        private IEconomicCalendarClient _calendarClient = EconomicCalendarManager.Instance.EconomicCalendar;
        private ECEconomicEventTrade _eventTrade;
        private ECEconomicEvent _economicEvent;
        /// <summary>
        /// Set only by the historical constructor; its order info and simple settings fill the
        /// read-only view.
        /// </summary>
        private HistoricalEventTradeOrder _eventTradeHistorical;
        /// <summary>
        /// Addresses the user can pick for alerts; SetAlertSettings rebuilds Emails from this list,
        /// and the alert dialog receives it as its choices.
        /// </summary>
        private readonly List<string> _emails;


        private Action _closeAction;
        /// <summary>
        /// True when the event's currency starts the symbol; set by SetConditions and combined with
        /// InvertLogic in SetInvertion.
        /// </summary>
        bool _currencyIsFirst;
        /// <summary>
        /// When true the red button stands for the low bound and the green for the high; when false
        /// they swap.
        /// </summary>
        bool _directionAsFirst;
        /// <summary>
        /// Built by CompareToChanged for the current mode and direction and called after Lowest or
        /// Highest changes to refresh the button texts; null until CompareToChanged first runs.
        /// </summary>
        private Action _redButtonDescriptionUpdate;
        private Action _greenButtonDescriptionUpdate;
        private bool _alertMode;
        private bool _invertLogic;
        private bool _editMode;
        private bool _leftValueEdit;
        private bool _rightValueEdit;
        private SelectableBrokerVM _selectedBroker;
        private string _economicEventName;
        private string _economicEventCountryShortName;
        private ECTradeOn _selectedTradeOn;
        private ECCompareTo _selectedCompareTo;
        private string _actual;
        private string _actualForComparison;
        private string _consensus;
        private string _previous;
        private string _revision;
        /// <summary>
        /// Captions under the buttons in historical mode; the manual variants further down replace
        /// them when the bounds are entered by hand.
        /// </summary>
        private string _ifNewLow = " if Actual is new Low";
        private string _ifNewHigh = " if Actual is new High";
        private string _symbol;
        private double _lotSie;
        private double _market;
        private double _spreadProtector;
        private double _zoneEntryProtector;
        private bool _isLoadingData;
        private string _lowest;
        private string _redManual;
        private string _highest;
        private string _greenManual;
        private string _redButtonDescription;
        private bool _redButtonFocused;
        /// <summary>
        /// Format strings with one placeholder for the bound value, pointed at the low or high
        /// formats by CompareToChanged; for example _lowFormat with Lowest "1.5" gives "LOW:1.5".
        /// </summary>
        private string _redButtonFormat = "{0}";
        private string _redUnderBtnDescription;
        private string _greenButtonDescription;
        private bool _greenButtonFocused;
        private string _greenButtonFormat = "{0}";
        private string _greenUnderBtnDescription;
        private string _comparisonSign;
        private string _selectionString;
        private string _lowFormat = "LOW:{0}";
        private string _highFormat = "HIGH:{0}";

        private string _ifNewLowManual = " if Actual is below DOWN";
        private string _ifNewHighManual = " if Actual is above UP";
        private string _lowFormatManual = "DOWN:{0}";
        private string _highFormatManual = "UP:{0}";
        private EPriceUnit _slPriceUnit;
        private double _slValue;
        private EPriceUnit _tpPriceUnit;
        private double _tpValue;
        private ETrailingType _trailingType;
        private double _trailingMargin;
        private double _stopLoss;
        private double _takeProfit;
        private ICommand _OKCommand;
        private ICommand _ShowEventHistoryCommand;
        private Visibility _brokerSelectionVisibility;
        private bool _isOrderConfig;
        private ICommand _showManualSettingsCommand;
        private ICommand _setLeftValueEditable;
        private ICommand _setLeftValueNonEditable;
        private ICommand _setRightValueEditable;
        private ICommand _setRightValueNonEditable;

        public EconomicEventTradeVM(ECEconomicEventTrade eventTrade, List<AccountParams> brokerConnections, List<string> emails)
        {
            // An event whose UTC time is now or already past opens read-only; only a future event
            // can be edited.
            if (eventTrade.EconomicEvent.TimeUTC <= DateTime.UtcNow)
            {
                EditMode = false;
            }
            else
            {
                EditMode = true;
            }
            _emails = emails;
            _eventTrade = eventTrade;
            _economicEvent = eventTrade.EconomicEvent;
            // Order matters here: _eventTrade is assigned before InvertLogic because a changed
            // InvertLogic runs CompareToChanged, which can read the trade's settings.
            AlertMode = eventTrade.AlertMode;
            InvertLogic = eventTrade.InvertLogic;

            // SetConditions needs the Symbol that SetOrderInfoValues loads. UpdateTradeSettings
            // then builds the button delegates that later commands call.
            SetEventValues(_economicEvent);
            SetOrderInfoValues(_eventTrade.OrderInfo);
            SetConditions(Symbol, _economicEvent.Country.Currency);
            UpdateTradeSettings(_eventTrade.EconomicEventTradeSettings);

            SetCommands();

            BrokerConnections = new ObservableCollection<SelectableBrokerVM>();
            foreach (var item in brokerConnections)
            {
                var broker = new SelectableBrokerVM(item);

                // A broker starts ticked when its AccountID matches the first item of any tuple
                // already saved in SelectedBrokers.
                if (eventTrade.SelectedBrokers.FirstOrDefault(d => d.Item1 == item.AccountID) != null)
                {
                    broker.IsSelected = true;
                }

                BrokerConnections.Add(broker);
            }

            // Runs last so that its ShowPopUP value, taken from the saved alert settings, replaces
            // the one the AlertMode setter may have forced on.
            SetAlertSettings();
        }

        /// <summary>
        /// Builds the read-only view of a past order. _invertLogic is written to the field and
        /// SetInvertion is called directly, because the InvertLogic setter would run
        /// CompareToChanged, which reads _eventTrade (null here) and calls button delegates that do
        /// not exist yet.
        /// </summary>
        public EconomicEventTradeVM(HistoricalEventTradeOrder historical)
        {
            EditMode = false;
            _economicEvent = historical.EconomicEvent;
            _eventTradeHistorical = historical;
            SetEventValues(_economicEvent);
            SetOrderInfoValues(_eventTradeHistorical.OrderInfo);
            _invertLogic = historical.InvertLogic;
            SetInvertion();
            SetConditions(Symbol, _economicEvent.Country.Currency);
            UpdateSimpleTradeSettings(_eventTradeHistorical.EconomicEventTradeSettings, historical.InvertLogic);
        }

        #endregion

        #region Public Members


        /// <summary>
        /// Stores the action the OK command runs once Validate passes; it has to be set before OK
        /// is pressed, since _OKCommandExecute calls it directly.
        /// </summary>
        public void SetOKCommand(Action closeAction)
        {
            _closeAction = closeAction;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns an empty string when the settings may be saved, otherwise the first problem
        /// found. The checks apply only in EditMode. A trade that is not an alert needs at least
        /// one ticked broker. Manual mode needs GeneralLow not above GeneralHigh: low 1.30 with
        /// high 1.25 is rejected, while equal bounds pass.
        /// </summary>
        private string Validate()
        {
            var result = String.Empty;
            if (EditMode)
            {
                if (!AlertMode)
                {
                    if (BrokerConnections.Where(d => d.IsSelected).Count() == 0)
                    {
                        result = "No brokers selected.";
                        return result;
                    }
                }
                if (SelectedCompareTo == ECCompareTo.Manual)
                {
                    if (_eventTrade.EconomicEventTradeSettings.ManualSettings.GeneralLow >
                        _eventTrade.EconomicEventTradeSettings.ManualSettings.GeneralHigh)
                    {
                        result = "UP and Down vaues are reversed.";
                        return result;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// On a valid form it runs the close action; otherwise it shows the error and leaves the
        /// dialog open.
        /// </summary>
        private void _OKCommandExecute(object o)
        {
            var error = Validate();
            if (string.IsNullOrEmpty(error))
            {
                _closeAction();
            }
            else
            {
                MessageBox.Show(error,
                                    "Information",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Opens the history dialog on HistoryDetails.Clone() together with the event. Only a true
        /// dialog result replaces the trade's HistoryDetails with the dialog's and refreshes
        /// Lowest, Highest and the button texts. On a false or null result the trade's
        /// HistoryDetails is not reassigned.
        /// </summary>
        private void requestData(object o)
        {
            EconomicEventHistoryVM tmp = new EconomicEventHistoryVM(_eventTrade.EconomicEventTradeSettings.HistoryDetails.Clone(), _eventTrade.EconomicEvent);
            wndEconomicEventHistory eventHistory = new wndEconomicEventHistory(tmp);
            eventHistory.DataContext = tmp;

            // ShowDialog returns a nullable bool; null and false are handled the same way.
            bool? result = eventHistory.ShowDialog();
            if (result.HasValue && result.Value)
            {
                _eventTrade.EconomicEventTradeSettings.HistoryDetails = tmp.EventHistoryDetails;
                UpdateHistoricalValues();
            }
        }

        /// <summary>
        /// Same pattern for the manual bounds: the dialog gets the current ManualSettings, and only
        /// on a true result is the returned object stored and UpdateManualValues run.
        /// </summary>
        private void showManualSettings(object o)
        {
            ManualSettingsVM tmp = new ManualSettingsVM(_eventTrade.EconomicEventTradeSettings.ManualSettings);

            wndManualSettings manualSettings = new wndManualSettings(tmp);

            bool? result = manualSettings.ShowDialog();
            if (result.HasValue && result.Value)
            {
                _eventTrade.EconomicEventTradeSettings.ManualSettings = tmp.ManualSettings;
                UpdateManualValues();
            }
        }

        /// <summary>
        /// Starts inline editing of the red bound, and only in manual mode. The editor text is
        /// preloaded with the raw GeneralLow when the red button stands for the low bound
        /// (_directionAsFirst), otherwise with GeneralHigh. RedButtonFocused is then raised for the
        /// view.
        /// </summary>
        private void setLeftValueEdit(object o)
        {
            if (SelectedCompareTo == ECCompareTo.Manual)
            {
                if (_directionAsFirst)
                {
                    RedManual = _eventTrade.EconomicEventTradeSettings.ManualSettings.GeneralLow.ToString();
                }
                else
                {
                    RedManual = _eventTrade.EconomicEventTradeSettings.ManualSettings.GeneralHigh.ToString();
                }
                LeftValueEdit = true;
                RedButtonFocused = true;
            }
        }

        /// <summary>
        /// Ends inline editing of the red bound by parsing the text back into the bound that
        /// setLeftValueEdit loaded, through TryParseLow or TryParseHigh depending on
        /// _directionAsFirst. On success, Lowest or Highest is taken from the settings' display
        /// value and the red text is rebuilt. On failure a warning is shown and Lowest and Highest
        /// are not touched. The editor closes in both cases.
        /// </summary>
        private void setLeftValueNonEdit(object o)
        {
            if (_directionAsFirst)
            {
                if (_eventTrade.EconomicEventTradeSettings.ManualSettings.TryParseLow(RedManual))
                {
                    Lowest = _eventTrade.EconomicEventTradeSettings.ManualSettings.GeneralLowDisplay;
                    _redButtonDescriptionUpdate();
                }
                else
                {
                    MessageBox.Show("Can not parse entered value.",
                        "Warning",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
            }
            else
            {
                if (_eventTrade.EconomicEventTradeSettings.ManualSettings.TryParseHigh(RedManual))
                {
                    Highest = _eventTrade.EconomicEventTradeSettings.ManualSettings.GeneralHighDisplay;
                    _redButtonDescriptionUpdate();
                }
                else
                {
                    MessageBox.Show("Can not parse entered value.",
                        "Warning",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
            }
            LeftValueEdit = false;
            RedButtonFocused = false;
        }

        /// <summary>
        /// Mirror of setLeftValueEdit for the green button with the bounds swapped: green loads
        /// GeneralHigh when _directionAsFirst and GeneralLow otherwise.
        /// </summary>
        private void setRightValueEdit(object o)
        {
            if (SelectedCompareTo == ECCompareTo.Manual)
            {
                if (_directionAsFirst)
                {
                    GreenManual = _eventTrade.EconomicEventTradeSettings.ManualSettings.GeneralHigh.ToString();
                }
                else
                {
                    GreenManual = _eventTrade.EconomicEventTradeSettings.ManualSettings.GeneralLow.ToString();
                }
                RightValueEdit = true;
                GreenButtonFocused = true;
            }
        }

        /// <summary>
        /// Mirror of setLeftValueNonEdit for the green editor: parsing targets the high bound when
        /// _directionAsFirst and the low bound otherwise, matching what setRightValueEdit loaded.
        /// </summary>
        private void setRightValueNonEdit(object o)
        {
            if (_directionAsFirst)
            {
                if (_eventTrade.EconomicEventTradeSettings.ManualSettings.TryParseHigh(GreenManual))
                {
                    Highest = _eventTrade.EconomicEventTradeSettings.ManualSettings.GeneralHighDisplay;
                    _greenButtonDescriptionUpdate();
                }
                else
                {
                    MessageBox.Show("Can not parse entered value.",
                        "Warning",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
            }
            else
            {
                if (_eventTrade.EconomicEventTradeSettings.ManualSettings.TryParseLow(GreenManual))
                {
                    Lowest = _eventTrade.EconomicEventTradeSettings.ManualSettings.GeneralLowDisplay;
                    _greenButtonDescriptionUpdate();
                }
                else
                {
                    MessageBox.Show("Can not parse entered value.",
                        "Warning",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
            }
            RightValueEdit = false;
            GreenButtonFocused = false;
        }

        #region Commands

        /// <summary>
        /// Defines the method to be called when the command is invoked.
        /// </summary>
        private void SetCommands()
        {
            // Each command wraps one private handler in a DelegateCommand; the editable-trade
            // constructor calls this method after the settings are loaded.
            ShowEventHistoryCommand = new DelegateCommand(requestData);
            ShowManualSettingsCommand = new DelegateCommand(showManualSettings);
            SetLeftValueEditable = new DelegateCommand(setLeftValueEdit);
            SetLeftValueNonEditable = new DelegateCommand(setLeftValueNonEdit);
            SetRightValueEditable = new DelegateCommand(setRightValueEdit);
            SetRightValueNonEditable = new DelegateCommand(setRightValueNonEdit);
            ShowAlertSettingsCommand = new DelegateCommand(ShowAlertSettings);
            OKCommand = new DelegateCommand(_OKCommandExecute);

        }

        #endregion

        /// <summary>
        /// Loads the comparison mode from the trade settings. CompareToChanged(false) is called
        /// explicitly because the SelectedCompareTo setter reacts only to a change, so the button
        /// delegates would stay unbuilt whenever the saved mode equals the current one.
        /// </summary>
        private void UpdateTradeSettings(ECEventTradeSettings tradeSettings)
        {
            SelectedCompareTo = _eventTrade.EconomicEventTradeSettings.SettingsType;
            CompareToChanged(false);

            // Manual bounds are available at once, so nothing is loading.
            if (tradeSettings.SettingsType == ECCompareTo.Manual)
            {
                UpdateManualValues();
                IsLoadingData = false;
            }
            else
            {
                // With history already cached, the extremes are read immediately and loading ends.
                if (tradeSettings.HistoryDetails != null && tradeSettings.HistoryDetails.EventHistory.Count > 0)
                {
                    UpdateHistoricalValues();
                    IsLoadingData = false;
                }
                else
                {
                    // Otherwise the saved selection is sent to the calendar client. IsLoadingData
                    // stays true until callbackMethod stores the returned events.
                    var selection = tradeSettings.HistoryDetails.Selection;
                    _calendarClient.GetEventHistory(selection, callbackMethod);
                    IsLoadingData = true;
                }
            }
        }

        /// <summary>
        /// Fills the comparison fields of the read-only view. The field is written before the
        /// property so the setter sees no change and skips its own CompareToChanged, which would
        /// read _eventTrade. CompareToChanged(true) then builds the delegates without loading
        /// bounds. The order's stored display values supply Highest and Lowest before both button
        /// texts are refreshed.
        /// </summary>
        private void UpdateSimpleTradeSettings(ECEventTradeSimpleSettings tradeSettings, bool invertLogic)
        {
            _selectedCompareTo = tradeSettings.SettingsType;
            SelectedCompareTo = tradeSettings.SettingsType;

            CompareToChanged(true);
            Highest = tradeSettings.HighestDisplay;
            Lowest = tradeSettings.LowestDisplay;
            _redButtonDescriptionUpdate();
            _greenButtonDescriptionUpdate();
        }

        /// <summary>
        /// Copies the event's display strings. ActualForComparison falls back to the literal
        /// "{Actual}" while no actual value is known, so the comparison text shows a placeholder
        /// rather than a blank.
        /// </summary>
        private void SetEventValues(ECEconomicEvent economicEvent)
        {
            Actual = economicEvent.ActualDisplay;
            if (string.IsNullOrEmpty(Actual))
            {
                ActualForComparison = "{Actual}";
            }
            else
            {
                ActualForComparison = Actual;
            }
            Consensus = economicEvent.ConsensusDisplay;
            Previous = economicEvent.PreviousDisplay;
            Revision = economicEvent.RevisionDisplay;
            EconomicEventName = economicEvent.Name;
            EconomicEventCountryShortName = economicEvent.Country.ShortName;
        }

        /// <summary>
        /// A stop loss or take profit of 0 means none: only a nonzero value sets the unit to Pips
        /// and copies the value. This mirrors GetValues, which writes 0 when the unit is None.
        /// StopLoss 25 loads as Pips with SlValue 25, while StopLoss 0 leaves the unit and value
        /// untouched. Without order info the form starts with an empty symbol, lot size 0.01 and
        /// both protectors at 0.1.
        /// </summary>
        private void SetOrderInfoValues(ECOrderInfo orderInfo)
        {
            if (orderInfo != null)
            {
                Symbol = orderInfo.Symbol;
                Lotsize = orderInfo.Amount;

                if (orderInfo.StopLoss != 0)
                {
                    SlPriceUnit = EPriceUnit.Pips;
                    SlValue = orderInfo.StopLoss;
                }

                if (orderInfo.TakeProfit != 0)
                {
                    TpPriceUnit = EPriceUnit.Pips;
                    TpValue = orderInfo.TakeProfit;
                }

                TrailingType = orderInfo.TrailingType;
                TrailingMargin = orderInfo.TrailingMargin;
                SpreadProtector = orderInfo.SpreadProtector;
                ZoneEntryProtector = orderInfo.ZoneEntryProtector;
            }
            else
            {
                Symbol = string.Empty;
                Lotsize = 0.01;
                SpreadProtector = 0.1;
                ZoneEntryProtector = 0.1;
            }
        }

        /// <summary>
        /// Rebuilds the button wording after the mode or direction changes. For Historical and
        /// Manual the bounds are reloaded first, except when fromHistoricalOrder is set, since then
        /// there is no _eventTrade. Each button then gets a format, a caption and a delegate tied
        /// to Lowest or Highest. For example, in manual mode with _directionAsFirst true and Lowest
        /// "1.2", red reads "DOWN:1.2" with " if Actual is below DOWN" beneath it.
        /// </summary>
        private void CompareToChanged(bool fromHistoricalOrder = false)
        {
            if (SelectedCompareTo == ECCompareTo.Historical)
            {

                if (!fromHistoricalOrder)
                {
                    // fullUpdate is false because the delegates are replaced below and both are
                    // called once at the end.
                    UpdateHistoricalValues(false);
                }

                if (_directionAsFirst)
                {
                    _redButtonFormat = _lowFormat;
                    RedUnderBtnDescription = _ifNewLow;
                    _redButtonDescriptionUpdate = () =>
                    {
                        RedButtonDescription = string.Format(_redButtonFormat, Lowest);
                    };

                    _greenButtonFormat = _highFormat;
                    GreenUnderBtnDescription = _ifNewHigh;
                    _greenButtonDescriptionUpdate = () =>
                    {
                        GreenButtonDescription = string.Format(_greenButtonFormat, Highest);
                    };
                }
                else
                {
                    // Reverse direction: red now shows the high bound and green the low bound.
                    _redButtonFormat = _highFormat;
                    RedUnderBtnDescription = _ifNewHigh;
                    _redButtonDescriptionUpdate = () =>
                    {
                        RedButtonDescription = string.Format(_redButtonFormat, Highest);
                    };

                    _greenButtonFormat = _lowFormat;
                    GreenUnderBtnDescription = _ifNewLow;
                    _greenButtonDescriptionUpdate = () =>
                    {
                        GreenButtonDescription = string.Format(_greenButtonFormat, Lowest);
                    };
                }
            }
            else if (SelectedCompareTo == ECCompareTo.Manual)
            {
                if (!fromHistoricalOrder)
                {
                    UpdateManualValues(false);
                }
                if (_directionAsFirst)
                {
                    _redButtonFormat = _lowFormatManual;
                    RedUnderBtnDescription = _ifNewLowManual;
                    _redButtonDescriptionUpdate = () =>
                    {
                        RedButtonDescription = string.Format(_redButtonFormat, Lowest);
                    };

                    _greenButtonFormat = _highFormatManual;
                    GreenUnderBtnDescription = _ifNewHighManual;
                    _greenButtonDescriptionUpdate = () =>
                    {
                        GreenButtonDescription = string.Format(_greenButtonFormat, Highest);
                    };
                }
                else
                {
                    _redButtonFormat = _highFormatManual;
                    RedUnderBtnDescription = _ifNewHighManual;
                    _redButtonDescriptionUpdate = () =>
                    {
                        RedButtonDescription = string.Format(_redButtonFormat, Highest);
                    };

                    _greenButtonFormat = _lowFormatManual;
                    GreenUnderBtnDescription = _ifNewLowManual;
                    _greenButtonDescriptionUpdate = () =>
                    {
                        GreenButtonDescription = string.Format(_greenButtonFormat, Lowest);
                    };
                }
            }

            // Both delegates are called here in every case, so they must exist by now; for a mode
            // other than Historical or Manual they keep whatever an earlier call assigned.
            _redButtonDescriptionUpdate();
            _greenButtonDescriptionUpdate();
        }

        /// <summary>
        /// Marks the currency as first when the symbol begins with it. Symbol "EURUSD" with
        /// currency "EUR" gives index 0 and sets the flag; currency "USD" gives 3 and leaves the
        /// flag as it was. SetInvertion then derives the direction.
        /// </summary>
        private void SetConditions(string symbol, string currency)
        {
            if (symbol.IndexOf(currency) == 0)
            {
                _currencyIsFirst = true;
            }
            SetInvertion();
        }

        /// <summary>
        /// The direction is the exclusive-or of InvertLogic and _currencyIsFirst. Currency first
        /// without inversion gives true and the sign " &gt; ", with red as the low side. Currency
        /// second without inversion gives false and the sign " &lt; ". Turning InvertLogic on flips
        /// each case.
        /// </summary>
        private void SetInvertion()
        {
            if (InvertLogic != _currencyIsFirst)
            {
                _directionAsFirst = true;
                ComparisonSign = " > ";
            }
            else
            {
                _directionAsFirst = false;
                ComparisonSign = " < ";

            }
        }

        private void SetValuesForHistoricalEventTradeOrder()
        {
            //Retrieve economic event values
            Actual = _eventTradeHistorical.EconomicEvent.ActualDisplay;
            Consensus = _eventTradeHistorical.EconomicEvent.ConsensusDisplay;
            Previous = _eventTradeHistorical.EconomicEvent.PreviousDisplay;
            Revision = _eventTradeHistorical.EconomicEvent.RevisionDisplay;

            //Retrieve order info values
            Symbol = _eventTradeHistorical.OrderInfo.Symbol;
            Lotsize = _eventTradeHistorical.OrderInfo.Amount;
            Market = _eventTradeHistorical.OpenPrice;
            SpreadProtector = _eventTradeHistorical.OrderInfo.SpreadProtector;
            ZoneEntryProtector = _eventTradeHistorical.OrderInfo.ZoneEntryProtector;
            StopLoss = _eventTradeHistorical.OrderInfo.StopLoss;
            TakeProfit = _eventTradeHistorical.OrderInfo.TakeProfit;

            if ((decimal)StopLoss == decimal.Zero)
            {
                SlPriceUnit = EPriceUnit.None;
            }
            else
            {
                SlPriceUnit = EPriceUnit.Pips;
            }

            if ((decimal)TakeProfit == decimal.Zero)
            {
                TpPriceUnit = EPriceUnit.None;
            }
            else
            {
                TpPriceUnit = EPriceUnit.Pips;
            }

            TrailingType = _eventTradeHistorical.OrderInfo.TrailingType;
            TrailingMargin = _eventTradeHistorical.OrderInfo.TrailingMargin;
        }

        /// <summary>
        /// Result handler for GetEventHistory. The work is posted through Dispatcher.BeginInvoke,
        /// so the property changes are raised through the view model's dispatcher and not directly
        /// on the calling thread. It stores the returned events as the history, refreshes the
        /// bounds and button texts, and ends the loading state.
        /// </summary>
        private void callbackMethod(ECEconomicCalendar calendar)
        {
            Dispatcher.BeginInvoke((Action)(() =>
                                       {
                                           _eventTrade.EconomicEventTradeSettings.HistoryDetails.EventHistory = calendar.EconomicEvents;
                                           UpdateHistoricalValues();
                                           IsLoadingData = false;
                                       }));
        }

        /// <summary>
        /// Takes Lowest and Highest from the ActualDisplay of EventWithLowestValue and
        /// EventWithHighestValue; each is left as it is when its event is null. The selection text
        /// is also refreshed when a selection exists. Passing false skips the button refresh, for
        /// callers that refresh the texts themselves afterwards.
        /// </summary>
        private void UpdateHistoricalValues(bool fullUpdate = true)
        {
            var tmp = _eventTrade.EconomicEventTradeSettings.HistoryDetails.EventWithLowestValue;
            if (tmp != null)
            {
                Lowest = tmp.ActualDisplay;
            }

            tmp = _eventTrade.EconomicEventTradeSettings.HistoryDetails.EventWithHighestValue;
            if (tmp != null)
            {
                Highest = tmp.ActualDisplay;
            }
            if (_eventTrade.EconomicEventTradeSettings.HistoryDetails.Selection != null)
            {
                SelectionString = _eventTrade.EconomicEventTradeSettings.HistoryDetails.Selection.ToString();
            }

            if (fullUpdate)
            {
                _redButtonDescriptionUpdate();
                _greenButtonDescriptionUpdate();
            }
        }

        /// <summary>
        /// Copies the manual bounds' display strings into Lowest and Highest; fullUpdate works as
        /// in UpdateHistoricalValues.
        /// </summary>
        private void UpdateManualValues(bool fullUpdate = true)
        {
            Lowest = _eventTrade.EconomicEventTradeSettings.ManualSettings.GeneralLowDisplay;
            Highest = _eventTrade.EconomicEventTradeSettings.ManualSettings.GeneralHighDisplay;

            if (fullUpdate)
            {
                _redButtonDescriptionUpdate();
                _greenButtonDescriptionUpdate();
            }
        }

        /// <summary>
        /// Writes the dialog state back into _eventTrade. A missing OrderInfo is first created with
        /// the trade's own Symbol. SL and TP are saved as 0 when their unit is None, so SlValue 20
        /// with unit None is stored as 0.
        /// </summary>
        private void GetValues()
        {
            _eventTrade.AlertMode = AlertMode;
            if (_eventTrade.OrderInfo == null)
            {
                _eventTrade.OrderInfo = new ECOrderInfo { Symbol = _eventTrade.Symbol };
            }
            _eventTrade.OrderInfo.Amount = Lotsize;
            _eventTrade.OrderInfo.SpreadProtector = SpreadProtector;
            _eventTrade.OrderInfo.ZoneEntryProtector = ZoneEntryProtector;
            _eventTrade.OrderInfo.StopLoss = SlPriceUnit == EPriceUnit.None ? 0 : SlValue;
            _eventTrade.OrderInfo.TakeProfit = TpPriceUnit == EPriceUnit.None ? 0 : TpValue;
            _eventTrade.OrderInfo.TrailingType = TrailingType;
            _eventTrade.OrderInfo.TrailingMargin = TrailingMargin;

            _eventTrade.EconomicEventTradeSettings.SettingsType = SelectedCompareTo;

            _eventTrade.InvertLogic = InvertLogic;
            // Outside alert mode the ticked brokers are saved as (AccountID, true) tuples; in
            // alert mode the list is emptied.
            if (!AlertMode)
            {
                _eventTrade.SelectedBrokers = BrokerConnections.Where(d => d.IsSelected).Select(d => new STuple<string, bool>(d.AccountID, true)).ToList();
            }
            else
            {
                _eventTrade.SelectedBrokers = new List<STuple<string, bool>>();
            }

            // Runs after order info, mode, inversion and brokers are written, so it sees the new
            // values; the alert settings follow it.
            _eventTrade.CreateTradeOrders();

            _eventTrade.AlertSettings = GetAlertSettings();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Each read runs GetValues first, so every read writes the form into the trade and calls
        /// CreateTradeOrders again.
        /// </summary>
        public ECEconomicEventTrade EventTrade
        {
            get
            {
                GetValues();
                return _eventTrade;
            }
        }

        /// <summary>
        /// Switching alert mode on also turns ShowPopUP on; switching it off leaves ShowPopUP as it
        /// is. Validate skips the broker check in alert mode, and GetValues clears the broker list.
        /// </summary>
        public bool AlertMode
        {
            get
            {
                return _alertMode;
            }
            set
            {
                if (_alertMode != value)
                {
                    _alertMode = value;
                    if (value)
                    {
                        ShowPopUP = true;
                    }
                    OnPropertyChanged("AlertMode");
                }
            }
        }

        /// <summary>
        /// A change recomputes the direction and then rebuilds the button wording, so red and green
        /// swap sides at once.
        /// </summary>
        public bool InvertLogic
        {
            get
            {
                return _invertLogic;
            }
            set
            {
                if (_invertLogic != value)
                {
                    _invertLogic = value;
                    SetInvertion();
                    CompareToChanged();
                    OnPropertyChanged("InvertLogic");
                }
            }
        }

        /// <summary>
        /// False for events at or before the current time and for historical orders; Validate only
        /// checks the form while this is true.
        /// </summary>
        public bool EditMode
        {
            get
            {
                return _editMode;
            }
            set
            {
                if (_editMode != value)
                {
                    _editMode = value;
                    OnPropertyChanged("EditMode");
                }
            }
        }

        /// <summary>
        /// Filled by the editable-trade constructor from the account list; Validate and GetValues
        /// read each entry's IsSelected.
        /// </summary>
        public ObservableCollection<SelectableBrokerVM> BrokerConnections { get; set; }

        public bool LeftValueEdit
        {
            get
            {
                return _leftValueEdit;
            }
            set
            {
                if (_leftValueEdit != value)
                {
                    _leftValueEdit = value;
                    OnPropertyChanged("LeftValueEdit");
                }
            }
        }

        public bool RightValueEdit
        {
            get
            {
                return _rightValueEdit;
            }
            set
            {
                if (_rightValueEdit != value)
                {
                    _rightValueEdit = value;
                    OnPropertyChanged("RightValueEdit");
                }
            }
        }

        public SelectableBrokerVM SelectedBroker
        {
            get
            {
                return _selectedBroker;
            }
            set
            {
                if (_selectedBroker != value)
                {
                    _selectedBroker = value;
                    OnPropertyChanged("SelectedBroker");
                }
            }
        }

        public string EconomicEventName
        {
            get
            {
                return _economicEventName;
            }
            set
            {
                if (_economicEventName != value)
                {
                    _economicEventName = value;
                    OnPropertyChanged("EconomicEventName");
                }
            }
        }

        public string EconomicEventCountryShortName
        {
            get
            {
                return _economicEventCountryShortName;
            }
            set
            {
                if (_economicEventCountryShortName != value)
                {
                    _economicEventCountryShortName = value;
                    OnPropertyChanged("EconomicEventCountryShortName");
                }
            }
        }

        public ECTradeOn SelectedTradeOn
        {
            get
            {
                return _selectedTradeOn;
            }
            set
            {
                if (_selectedTradeOn != value)
                {
                    _selectedTradeOn = value;
                    OnPropertyChanged("SelectedTradeOn");
                }
            }
        }

        /// <summary>
        /// A change rebuilds the button delegates and texts through CompareToChanged before the
        /// mode change itself is announced.
        /// </summary>
        public ECCompareTo SelectedCompareTo
        {
            get
            {
                return _selectedCompareTo;
            }
            set
            {
                if (_selectedCompareTo != value)
                {
                    _selectedCompareTo = value;
                    CompareToChanged();
                    OnPropertyChanged("SelectedCompareTo");
                }
            }
        }

        public string Actual
        {
            get
            {
                return _actual;
            }
            set
            {
                if (_actual != value)
                {
                    _actual = value;
                    OnPropertyChanged("Actual");
                }
            }
        }

        /// <summary>
        /// Set in SetEventValues to Actual, or to the "{Actual}" placeholder when Actual is empty.
        /// </summary>
        public string ActualForComparison
        {
            get
            {
                return _actualForComparison;
            }
            set
            {
                if (_actualForComparison != value)
                {
                    _actualForComparison = value;
                    OnPropertyChanged("ActualForComparison");
                }
            }
        }

        public string Consensus
        {
            get
            {
                return _consensus;
            }
            set
            {
                if (_consensus != value)
                {
                    _consensus = value;
                    OnPropertyChanged("Consensus");
                }
            }
        }

        public string Previous
        {
            get
            {
                return _previous;
            }
            set
            {
                if (_previous != value)
                {
                    _previous = value;
                    OnPropertyChanged("Previous");
                }
            }
        }

        public string Revision
        {
            get
            {
                return _revision;
            }
            set
            {
                if (_revision != value)
                {
                    _revision = value;
                    OnPropertyChanged("Revision");
                }
            }
        }

        public string Symbol
        {
            get
            {
                return _symbol;
            }
            set
            {
                if (_symbol != value)
                {
                    _symbol = value;
                    OnPropertyChanged("Symbol");
                }
            }
        }

        public double Lotsize
        {
            get
            {
                return _lotSie;
            }
            set
            {
                if (_lotSie != value)
                {
                    _lotSie = value;
                    OnPropertyChanged("Lotsize");
                }
            }
        }

        public double Market
        {
            get
            {
                return _market;
            }
            set
            {
                if (_market != value)
                {
                    _market = value;
                    OnPropertyChanged("Market");
                }
            }
        }

        public double SpreadProtector
        {
            get
            {
                return _spreadProtector;
            }
            set
            {
                if (_spreadProtector != value)
                {
                    _spreadProtector = value;
                    OnPropertyChanged("SpreadProtector");
                }
            }
        }

        public double ZoneEntryProtector
        {
            get
            {
                return _zoneEntryProtector;
            }
            set
            {
                if (_zoneEntryProtector != value)
                {
                    _zoneEntryProtector = value;
                    OnPropertyChanged("ZoneEntryProtector");
                }
            }
        }

        /// <summary>
        /// True while history is being fetched from the calendar client; cleared in callbackMethod,
        /// or set false directly when bounds are already available.
        /// </summary>
        public bool IsLoadingData
        {
            get { return _isLoadingData; }
            set
            {
                if (_isLoadingData != value)
                {
                    _isLoadingData = value;
                    OnPropertyChanged("IsLoadingData");
                }
            }
        }

        /// <summary>
        /// Display string of the low bound, shared by historical and manual modes. The setter does
        /// not refresh the button texts, so callers run the description delegates afterwards.
        /// </summary>
        public string Lowest
        {
            get
            {
                return _lowest;
            }
            set
            {
                if (_lowest != value)
                {
                    _lowest = value;
                    OnPropertyChanged("Lowest");
                }
            }
        }

        /// <summary>
        /// Text of the red inline editor; loaded by setLeftValueEdit and parsed back by
        /// setLeftValueNonEdit.
        /// </summary>
        public string RedManual
        {
            get
            {
                return _redManual;
            }
            set
            {
                if (_redManual != value)
                {
                    _redManual = value;
                    OnPropertyChanged("RedManual");
                }
            }
        }

        /// <summary>
        /// Display string of the high bound; it works like Lowest.
        /// </summary>
        public string Highest
        {
            get
            {
                return _highest;
            }
            set
            {
                if (_highest != value)
                {
                    _highest = value;
                    OnPropertyChanged("Highest");
                }
            }
        }

        /// <summary>
        /// Text of the green inline editor; loaded by setRightValueEdit and parsed back by
        /// setRightValueNonEdit.
        /// </summary>
        public string GreenManual
        {
            get
            {
                return _greenManual;
            }
            set
            {
                if (_greenManual != value)
                {
                    _greenManual = value;
                    OnPropertyChanged("GreenManual");
                }
            }
        }

        /// <summary>
        /// Written only by the red delegate built in CompareToChanged.
        /// </summary>
        public string RedButtonDescription
        {
            get
            {
                return _redButtonDescription;
            }
            set
            {
                if (_redButtonDescription != value)
                {
                    _redButtonDescription = value;
                    OnPropertyChanged("RedButtonDescription");
                }
            }
        }

        /// <summary>
        /// True while the red inline editor is open; it goes back to false when editing ends.
        /// </summary>
        public bool RedButtonFocused
        {
            get
            {
                return _redButtonFocused;
            }
            set
            {
                if (_redButtonFocused != value)
                {
                    _redButtonFocused = value;
                    OnPropertyChanged("RedButtonFocused");
                }
            }
        }

        /// <summary>
        /// Caption under the red button, chosen by CompareToChanged from the historical or manual
        /// condition texts.
        /// </summary>
        public string RedUnderBtnDescription
        {
            get
            {
                return _redUnderBtnDescription;
            }
            set
            {
                if (_redUnderBtnDescription != value)
                {
                    _redUnderBtnDescription = value;
                    OnPropertyChanged("RedUnderBtnDescription");
                }
            }
        }

        /// <summary>
        /// Written only by the green delegate built in CompareToChanged.
        /// </summary>
        public string GreenButtonDescription
        {
            get
            {
                return _greenButtonDescription;
            }
            set
            {
                if (_greenButtonDescription != value)
                {
                    _greenButtonDescription = value;
                    OnPropertyChanged("GreenButtonDescription");
                }
            }
        }

        public bool GreenButtonFocused
        {
            get
            {
                return _greenButtonFocused;
            }
            set
            {
                if (_greenButtonFocused != value)
                {
                    _greenButtonFocused = value;
                    OnPropertyChanged("GreenButtonFocused");
                }
            }
        }

        public string GreenUnderBtnDescription
        {
            get
            {
                return _greenUnderBtnDescription;
            }
            set
            {
                if (_greenUnderBtnDescription != value)
                {
                    _greenUnderBtnDescription = value;
                    OnPropertyChanged("GreenUnderBtnDescription");
                }
            }
        }

        public string ComparisonSign
        {
            get
            {
                return _comparisonSign;
            }
            set
            {
                if (_greenUnderBtnDescription != value)
                {
                    _comparisonSign = value;
                    OnPropertyChanged("ComparisonSign");
                }
            }
        }

        /// <summary>
        /// Text of the current history selection, set by UpdateHistoricalValues when a selection
        /// exists.
        /// </summary>
        public string SelectionString
        {
            get
            {
                return _selectionString;
            }
            set
            {
                if (_selectionString != value)
                {
                    _selectionString = value;
                    OnPropertyChanged("SelectionString");
                }
            }
        }

        /// <summary>
        /// With None, GetValues saves a stop loss of 0 whatever SlValue holds.
        /// </summary>
        public EPriceUnit SlPriceUnit
        {
            get
            {
                return _slPriceUnit;
            }
            set
            {
                if (_slPriceUnit != value)
                {
                    _slPriceUnit = value;
                    OnPropertyChanged("SlPriceUnit");
                }
            }
        }

        public double SlValue
        {
            get
            {
                return _slValue;
            }
            set
            {
                if (_slValue != value)
                {
                    _slValue = value;
                    OnPropertyChanged("SlValue");
                }
            }
        }

        /// <summary>
        /// With None, GetValues saves a take profit of 0 whatever TpValue holds.
        /// </summary>
        public EPriceUnit TpPriceUnit
        {
            get
            {
                return _tpPriceUnit;
            }
            set
            {
                if (_tpPriceUnit != value)
                {
                    _tpPriceUnit = value;
                    OnPropertyChanged("TpPriceUnit");
                }
            }
        }

        public double TpValue
        {
            get
            {
                return _tpValue;
            }
            set
            {
                if (_tpValue != value)
                {
                    _tpValue = value;
                    OnPropertyChanged("TpValue");
                }
            }
        }

        public ETrailingType TrailingType
        {
            get
            {
                return _trailingType;
            }
            set
            {
                if (_trailingType != value)
                {
                    _trailingType = value;
                    OnPropertyChanged("TrailingType");
                }
            }
        }

        public double TrailingMargin
        {
            get
            {
                return _trailingMargin;
            }
            set
            {
                if (_trailingMargin != value)
                {
                    _trailingMargin = value;
                    OnPropertyChanged("TrailingMargin");
                }
            }
        }

        public double StopLoss
        {
            get
            {
                return _stopLoss;
            }
            set
            {
                if (_stopLoss != value)
                {
                    _stopLoss = value;
                    OnPropertyChanged("StopLoss");
                }
            }
        }

        public double TakeProfit
        {
            get
            {
                return _takeProfit;
            }
            set
            {
                if (_takeProfit != value)
                {
                    _takeProfit = value;
                    OnPropertyChanged("TakeProfit");
                }
            }
        }

        /// <summary>
        /// Gets or sets the OKCommand.
        /// </summary>
        public ICommand OKCommand
        {
            get
            {
                return _OKCommand;
            }
            set
            {
                if (Equals(value, _OKCommand))
                {
                    return;
                }

                _OKCommand = value;
                OnPropertyChanged("OKCommand");
            }
        }

        /// <summary>
        /// Gets or sets the ShowEventHistoryCommand.
        /// </summary>
        public ICommand ShowEventHistoryCommand
        {
            get
            {
                return _ShowEventHistoryCommand;
            }
            set
            {
                if (Equals(value, _ShowEventHistoryCommand))
                {
                    return;
                }

                _ShowEventHistoryCommand = value;
                OnPropertyChanged("OKCommand");
            }
        }

        public ICommand ShowManualSettingsCommand
        {
            get
            {
                return _showManualSettingsCommand;
            }
            set
            {
                if (Equals(value, _showManualSettingsCommand))
                {
                    return;
                }

                _showManualSettingsCommand = value;
                OnPropertyChanged("ShowManualSettingsCommand");
            }
        }

        /// <summary>
        /// Commands for the inline bound editors. The Editable ones act only in manual mode; the
        /// NonEditable ones parse the text and close the editor.
        /// </summary>
        public ICommand SetLeftValueEditable
        {
            get
            {
                return _setLeftValueEditable;
            }
            set
            {
                if (Equals(value, _setLeftValueEditable))
                {
                    return;
                }

                _setLeftValueEditable = value;
                OnPropertyChanged("SetLeftValueEditable");
            }
        }

        public ICommand SetLeftValueNonEditable
        {
            get
            {
                return _setLeftValueNonEditable;
            }
            set
            {
                if (Equals(value, _setLeftValueNonEditable))
                {
                    return;
                }

                _setLeftValueNonEditable = value;
                OnPropertyChanged("SetLeftValueNonEditable");
            }
        }

        public ICommand SetRightValueEditable
        {
            get
            {
                return _setRightValueEditable;
            }
            set
            {
                if (Equals(value, _setRightValueEditable))
                {
                    return;
                }

                _setRightValueEditable = value;
                OnPropertyChanged("SetRightValueEditable");
            }
        }

        public ICommand SetRightValueNonEditable
        {
            get
            {
                return _setRightValueNonEditable;
            }
            set
            {
                if (Equals(value, _setRightValueNonEditable))
                {
                    return;
                }

                _setRightValueNonEditable = value;
                OnPropertyChanged("SetRightValueNonEditable");
            }
        }

        /// <summary>
        /// Unlike most setters here, this one raises PropertyChanged even when the value is
        /// unchanged.
        /// </summary>
        public Visibility BrokerSelectionVisibility
        {
            get
            {
                return _brokerSelectionVisibility;
            }
            set
            {
                _brokerSelectionVisibility = value;
                OnPropertyChanged("BrokerSelectionVisibility");
            }
        }

        public bool IsEditMode
        {
            get
            {
                return _isOrderConfig;
            }
            set
            {
                _isOrderConfig = value;
                OnPropertyChanged("IsOrderConfig");
            }
        }

        #region Alert items

        private ICommand _showAlertSettings;


        /// <summary>
        /// Rebuilds Emails from the available addresses and ticks each one that appears in the
        /// saved alert settings, compared case-insensitively with the invariant culture. Saved
        /// addresses missing from the available list get no entry, so GetAlertSettings will not
        /// return them. The three flags are copied, and Emails is announced by hand because its
        /// auto-property does not notify.
        /// </summary>
        private void SetAlertSettings()
        {
            Emails = new ObservableCollection<EmailSelectableVM>();
            var details = _eventTrade.AlertSettings;
            foreach (var email in _emails)
            {
                var isSelected = details.Emails.FirstOrDefault(d => string.Equals(d, email, StringComparison.InvariantCultureIgnoreCase)) != null;
                Emails.Add(new EmailSelectableVM()
                    {
                        Email = email,
                        IsSelected = isSelected
                    });
            }

            ShowPopUP = details.ShowAlertPopUp;
            SendEmails = details.SendEmails;
            ShowPopUPBeforeEvent = details.ShowAlertPopUpBeforeEvent;

            OnPropertyChanged("Emails");
        }

        /// <summary>
        /// Builds a new settings object from the current form: only the addresses ticked in Emails,
        /// plus the three alert flags.
        /// </summary>
        private ECEconomicEventAlertSettings GetAlertSettings()
        {
            return new ECEconomicEventAlertSettings()
                {
                    Emails = Emails.Where(d => d.IsSelected).Select(d => d.Email).ToList(),
                    SendEmails = SendEmails,
                    ShowAlertPopUp = ShowPopUP,
                    ShowAlertPopUpBeforeEvent = ShowPopUPBeforeEvent
                };
        }

        public ObservableCollection<EmailSelectableVM> Emails { get; set; }

        bool _showPopUP { get; set; }
        public bool ShowPopUP
        {
            get
            {
                return _showPopUP;
            }
            set
            {
                if (_showPopUP != value)
                {
                    _showPopUP = value;
                    OnPropertyChanged("ShowPopUP");
                }
            }
        }
        bool _sendEmails { get; set; }
        public bool SendEmails
        {
            get
            {
                return _sendEmails;
            }
            set
            {
                if (_sendEmails != value)
                {
                    _sendEmails = value;
                    OnPropertyChanged("SendEmails");
                }
            }
        }
        bool _showPopUPBeforeEvent { get; set; }
        public bool ShowPopUPBeforeEvent
        {
            get
            {
                return _showPopUPBeforeEvent;
            }
            set
            {
                if (_showPopUPBeforeEvent != value)
                {
                    _showPopUPBeforeEvent = value;
                    OnPropertyChanged("ShowPopUPBeforeEvent");
                }
            }
        }

        public ICommand ShowAlertSettingsCommand
        {
            get
            {
                return _showAlertSettings;
            }
            set
            {
                if (Equals(value, _showAlertSettings))
                {
                    return;
                }

                _showAlertSettings = value;
                OnPropertyChanged("ShowAlertSettings");
            }
        }

        /// <summary>
        /// The current form choices are saved into the trade first, so the dialog opens with them.
        /// Only a true result replaces them with the dialog's result and rebuilds Emails; on cancel
        /// the snapshot just saved stays in place.
        /// </summary>
        private void ShowAlertSettings(object o)
        {
            _eventTrade.AlertSettings = GetAlertSettings();
            var tmp = new ECEconomicEventAlertSettingsVM(_eventTrade.AlertSettings, _emails);
            wndNotificationSettings alertSettings = new wndNotificationSettings(tmp);

            bool? result = alertSettings.ShowDialog();
            if (result.HasValue && result.Value)
            {
                _eventTrade.AlertSettings = tmp.ResultSettings;
                SetAlertSettings();
            }
        }

        #endregion

        #endregion


    }
}
