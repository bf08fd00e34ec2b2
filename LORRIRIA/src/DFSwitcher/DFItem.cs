/*
 * Pairs a display description with a data-feed instance and raises change notifications when
 * either is replaced, so a bound list can show and track it. Two items compare equal when their
 * descriptions match ignoring case, whatever feeds they hold.
 */
using System;
using System.ComponentModel;
using LORRIRIA.Interfaces;

namespace LORRIRIA.DFSwitcher
{
    public class DFItem : INotifyPropertyChanged
    {
        #region Fields

        private string _description { get; set; }

        #endregion

        #region Properties

        public string Description
        {
            get { return _description; }
            set
            {
                if (!String.Equals(_description, value))
                {
                    _description = value;
                    RaisePropertyChanged("Description");
                }
            }
        }

        #endregion

        #region Fields

        private IDataFeed _dFeed { get; set; }

        #endregion

        #region Properties

        public IDataFeed DFeed
        {
            get
            {
                return _dFeed;
            }
            set
            {
                // Interfaces cannot overload !=, so this is a reference comparison: assigning
                // another instance of the same feed type still raises DFeed.
                if (_dFeed != value)
                {
                    _dFeed = value;
                    RaisePropertyChanged("DFeed");
                }
            }
        }

        #endregion

        #region Methods

        #region Equals

        /// <summary>
        /// Compares Description only, case-insensitively under the invariant culture, so "Primary"
        /// equals "PRIMARY". A null or non-DFItem argument gives false.
        /// </summary>
        public override bool Equals(object dFItem)
        {
            if ((dFItem != null) && dFItem is DFItem)
            {
                var item = dFItem as DFItem;
                return String.Equals(this.Description, item.Description, StringComparison.InvariantCultureIgnoreCase);
            }
            return false;
        }
        #endregion

        #region RaisePropertyChanged

        protected virtual void RaisePropertyChanged(String propertyName)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot leave a null to invoke.
            var handler = PropertyChanged;

            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #endregion

        #region Events

        #region INotifyPropertyChanged Realization

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #endregion
    }
}
