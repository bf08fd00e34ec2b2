/*
 * Holds the settings for the Fibonacci trading tool: two on/off flags, two distances each paired
 * with a unit choice, and lists of time, day and price ranges. Each flag, distance and unit
 * property keeps its own private field. Their setters return early on an unchanged value, and
 * otherwise store it and raise PropertyChanged with the property's name. The lists and Is24 are
 * plain auto-properties that are hidden from browsing and raise no notifications. The constructor
 * sets the defaults.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using LORRIRIA.Interfaces;
using LORRIRIA.PropertyGrid;

namespace LORRIRIA.Classes.AppColors
{
    [DisplayName("Power Fibonacci Tool")]
    [Serializable]
    public class TradableSmartFibStyle : INotifyPropertyChanged
    {
        private bool _isCurrentSmartFib;
        private bool _use5PercentRule;
        private int _distanceBeyondAStop;
        private PercentageBeyondAStop _distanceBeyondAStopType;
        private PercentageBeyondAStop _distanceFromDLimitType;
        private int _distanceFromDLimit;

        [DisplayName("Trade Current Smart Fib Only?")]
        public bool IsCurrentSmartFib
        {
            get
            {
                return _isCurrentSmartFib;
            }
            set
            {
                // Because of this early return, assigning the same value produces no change
                // notification.
                if (value == _isCurrentSmartFib) return;
                _isCurrentSmartFib = value;
                OnPropertyChanged();
            }
        }

        [DisplayName("Use 5% Rule (within 5% of level)?")]
        public bool Use5PercentRule
        {
            get
            {
                return _use5PercentRule;
            }
            set
            {
                if (value == _use5PercentRule) return;
                _use5PercentRule = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The setter stores any int it receives without clamping it; the attribute's 0, 100 and 1
        /// are not checked here.
        /// </summary>
        [DisplayName("Distance beyond A for Stop")]
        [NumericUpDown(0, 100, 1)]
        public int DistanceBeyondAStop
        {
            get
            {
                return _distanceBeyondAStop;
            }
            set
            {
                if (value == _distanceBeyondAStop) return;
                _distanceBeyondAStop = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The blank display name leaves this row without a caption. The enum chooses the unit for
        /// DistanceBeyondAStop, and the constructor gives it Percent.
        /// </summary>
        [DisplayName("")]
        public PercentageBeyondAStop DistanceBeyondAStopType
        {
            get
            {
                return _distanceBeyondAStopType;
            }
            set
            {
                if (value == _distanceBeyondAStopType) return;
                _distanceBeyondAStopType = value;
                OnPropertyChanged();
            }
        }

        [DisplayName("Distance from D for Limit")]
        [NumericUpDown(0, 100, 1)]
        public int DistanceFromDLimit
        {
            get
            {
                return _distanceFromDLimit;
            }
            set
            {
                if (value == _distanceFromDLimit) return;
                _distanceFromDLimit = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This uses the same enum type as the stop distance, but the constructor gives it Pips
        /// rather than Percent.
        /// </summary>
        [DisplayName("")]
        public PercentageBeyondAStop DistanceFromDLimitType
        {
            get
            {
                return _distanceFromDLimitType;
            }
            set
            {
                if (value == _distanceFromDLimitType) return;
                _distanceFromDLimitType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The lists and Is24 are hidden from browsing. Replacing or editing them raises no
        /// PropertyChanged, so listeners must read them again themselves.
        /// </summary>
        [Browsable(false)]
        public List<ActivityRange> TimeFrequency { get; set; }

         [Browsable(false)]
        public List<DaysRange> DaysFrequency { get; set; }

        [Browsable(false)]
        public List<PriceRange> PriceFrequency { get; set;}

        [Browsable(false)]
        public bool Is24 { get; set; }

        /// <summary>
        /// The defaults are assigned through the property setters, so each value that differs from
        /// its field's default raises PropertyChanged; no handler can be attached yet. The three
        /// lists start empty, not null, so callers can add to them at once.
        /// </summary>
        public TradableSmartFibStyle()
        {
            DistanceBeyondAStop = 10;
            DistanceFromDLimit = 10;
            Use5PercentRule = true;
            IsCurrentSmartFib = true;
            DistanceFromDLimitType = PercentageBeyondAStop.Pips;
            DistanceBeyondAStopType = PercentageBeyondAStop.Percent;
            Is24 = true;
            TimeFrequency = new List<ActivityRange>();
            DaysFrequency = new List<DaysRange>();
            PriceFrequency = new List<PriceRange>();
        }

#region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            // Copying the delegate to a local first keeps the null check and the call on the same
            // value, even if a subscriber is removed in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
#endregion
    }
}
