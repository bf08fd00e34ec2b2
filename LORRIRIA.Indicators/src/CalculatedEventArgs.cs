using System;
using System.Collections.ObjectModel;

namespace LORRIRIA.Indicators
{
    /// <summary>
    /// Event arguments of the calculation event.
    /// </summary>
    public class CalculatedEventArgs : EventArgs
    {
        /// <summary>
        /// The collection is read-only, but the property setter can replace it whole.
        /// </summary>
        private ReadOnlyCollection<Nullable<double>> values;
        /// <summary>
        /// Set when the calculation added a new record rather than updating the last one.
        /// </summary>
        private bool recordAdded;

        /// <summary>
        /// Initializes a new instance of the <see cref="CalculatedEventArgs"/> class.
        /// </summary>
        public CalculatedEventArgs()
        {
        }

        /// <summary>
        /// Gets or sets the calculated indicator values.
        /// </summary>
        public ReadOnlyCollection<Nullable<double>> Values
        {
            get { return values; }
            set { values = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a new record was added.
        /// </summary>
        public bool WasRecordAdded
        {
            get { return recordAdded; }
            set { recordAdded = value; }
        }
    }
}
