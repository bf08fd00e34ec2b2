/*
 * Backs a dialog that creates or edits an alert tied to a drawn chart object. The constructor
 * picks the allowed conditions from the object's line study type, lists the symbol followed by
 * each indicator series name, and restores an edited alert's series, condition, trigger and
 * comment. CreateAlert maps SelectedCondition to an object-alert class and, when a series other
 * than the symbol is selected, looks that name up as an indicator. OnPropertyChanged regenerates
 * Comment when the condition, series or object name changes.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using JetBrains.Annotations;

using LORRIRIA.Chart.Alerts.ObjectAlerts;
using LORRIRIA.Converters;
using LORRIRIA.Helpers;
using LORRIRIA.Indicators;

namespace LORRIRIA.Chart.Alerts
{
    public class AddObjectAlertViewModel : AddAlertBaseViewModel
    {
        private readonly IndicatorManager _indicatorManager;
        /// <summary>
        /// Doubles as the first Series entry; CreateAlert treats any other selected name as an
        /// indicator name.
        /// </summary>
        private readonly string _symbol;
        private List<string> _series;
        private string _selectedSeries;
        private List<Condition> _conditions;
        private string _objectName;

        public string ObjectName
        {
            get { return _objectName; }
            set
            {
                if (value == _objectName) return;
                _objectName = value;
                OnPropertyChanged("ObjectName");
            }
        }

        public List<string> Series
        {
            get { return _series; }
            set
            {
                if (Equals(value, _series)) return;
                _series = value;
                OnPropertyChanged("Series");
            }
        }

        public string SelectedSeries
        {
            get { return _selectedSeries; }
            set
            {
                if (value == _selectedSeries) return;
                _selectedSeries = value;
                OnPropertyChanged("SelectedSeries");
            }
        }

        public List<Condition> Conditions
        {
            get { return _conditions; }
            set
            {
                if (Equals(value, _conditions)) return;
                _conditions = value;
                OnPropertyChanged("Conditions");
            }
        }

        public AddObjectAlertViewModel(IndicatorManager indicatorManager, string symbol, Type lineStudyType, HashSet<string> reservedAlertname, ObjectBaseAlert alert = null)
            : base(alert, null, reservedAlertname)
        {
            _indicatorManager = indicatorManager;
            // Types are compared exactly, so a subclass of these line studies gets the default
            // condition list.
            if (lineStudyType == typeof(ModulusFE.LineStudies.VerticalLine))
            {
                Conditions = new List<Condition> { Condition.Crossing };
            }
            else if (lineStudyType == typeof (ModulusFE.LineStudies.ParallelLine))
            {
                Conditions = new List<Condition> { Condition.ExitingChannel, Condition.EnteringChannel, Condition.InsideChannel, Condition.OutsideChannel };
            }
            else if (lineStudyType == typeof(ModulusFE.LineStudies.Ellipse) || lineStudyType == typeof(ModulusFE.LineStudies.Rectangle))
            {
                Conditions = new List<Condition> { Condition.CrossingIn, Condition.CrossingOut};
            }
            else
            {
                Conditions = new List<Condition> { Condition.Crossing, Condition.CrossingUp, Condition.CrossingDown, Condition.More, Condition.Less };
            }
            // The first allowed condition is the default; an edited alert's condition replaces it
            // below.
            SelectedCondition = Conditions.First();
            _symbol = symbol;
            // The symbol is inserted at index 0 so that it is both the first entry and the default
            // selection.
            var series = _indicatorManager.GetIndicatorsSeries().Select(indicator => indicator.Name).ToList();
            series.Insert(0, _symbol);
            Series = series;
            SelectedSeries = _symbol;
            
            if (alert != null)
            {
                // An empty IndicatorKey keeps the symbol selected.
                if (!string.IsNullOrEmpty(alert.IndicatorKey))
                    SelectedSeries = alert.IndicatorKey;
                SelectedCondition = alert.Condition;
                SelectedTrigger = alert.Trigger;
                Comment = alert.Comment;
            }
        }

        /// <summary>
        /// Exposes the base Alert cast to ObjectBaseAlert; a non-null alert of another kind makes
        /// the cast throw InvalidCastException.
        /// </summary>
        public new ObjectBaseAlert Alert { get { return (ObjectBaseAlert)base.Alert; } }

        /// <summary>
        /// Returns null for a condition without an object-alert class, and also when the selected
        /// series name no longer resolves to an indicator. When the symbol is selected, Indicator
        /// and IsIndicatorSource are not set here.
        /// </summary>
        protected override Alert CreateAlert()
        {
            ObjectBaseAlert alert = null;

            switch (SelectedCondition)
            {
                case Condition.Crossing:
                    alert = new CrossesObjectAlert();
                    break;
                case Condition.CrossingUp:
                    alert = new CrossesUpObjectAlert();
                    break;
                case Condition.CrossingDown:
                    alert = new CrossesDownObjectAlert();
                    break;
                case Condition.Less:
                    alert = new LessObjectAlert();
                    break;
                case Condition.More:
                    alert = new MoreObjectAlert();
                    break;
                case Condition.EnteringChannel:
                    alert = new EnteringChannelObjectAlert();
                    break;
                case Condition.ExitingChannel:
                    alert = new ExitingChannelObjectAlert();
                    break;
                case Condition.InsideChannel:
                    alert = new InsideChannelObjectAlert();
                    break;
                case Condition.OutsideChannel:
                    alert = new OutsideChannelObjectAlert();
                    break;
                case Condition.CrossingIn:
                    alert = new CrossesInObjectAlert();
                    break;
                case Condition.CrossingOut:
                    alert = new CrossesOutObjectAlert();
                    break;
            }

            if (alert != null)
            {
                if (SelectedSeries != _symbol)
                {
                    var indicator = _indicatorManager.GetIndicatorByName(SelectedSeries);
                    if (indicator == null)
                        return null;

                    alert.Indicator = indicator;
                    alert.IsIndicatorSource = true;
                }
                alert.Trigger = SelectedTrigger;
            }

            return alert;
        }

        /// <summary>
        /// Nothing is restored here; series, condition, trigger and comment are restored in the
        /// constructor.
        /// </summary>
        public override void SetAlertsValues(Alert modifiedAlert)
        {
        }

        public override bool Validate()
        {
            return base.Validate();
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == AddAlertBaseViewModel.SelectedConditionPropertyName || propertyName == "SelectedSeries" 
                || propertyName == "ObjectName" && propertyName != "SupportedFrequencies")
                Comment = GetComments();
        }

        public string GetComments()
        {
            string symbol = string.Empty;
            if (!string.IsNullOrEmpty(SelectedSeries))
                symbol = SelectedSeries;
            else if (!string.IsNullOrEmpty(SelectedSymbol))
                symbol = SelectedSymbol;
            else 
                return string.Empty;
            
            return string.Format("{0} {1} {2}", symbol, ConditionTypeToStringConverter.ConditionTypeToName[SelectedCondition], ObjectName);
        }
    }
}
