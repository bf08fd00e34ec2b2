/*
 * Holds the value array of one chart line and raises Calculated whenever the array is replaced.
 * The event passes a read-only wrapper of the array, or null, together with the WasRecordAdded
 * flag, which is then reset so the flag applies to a single assignment. Name comes from the
 * wrapped chart indicator and is null when none is set.
 */
using System;
using System.Collections.Generic;
using ModulusFE;
using ModulusFE.Indicators;

namespace LORRIRIA.Indicators
{
    public class CustomIndicator
    {
        double?[] values;

        public string Name { get { return this.WrappedIndicator?.Name; } }

        public ModulusFE.Indicators.CustomIndicator WrappedIndicator { get; set; }

        public event EventHandler<CalculatedEventArgs> Calculated;

        internal bool WasRecordAdded;

        public double?[] Values
        {
            get { return this.values; }
            set
            {
                this.values = value;
                // Array.AsReadOnly wraps rather than copies, so later writes into the same array
                // are visible to handlers.
                this.OnCalculated(new CalculatedEventArgs
                {
                    Values = value != null ? Array.AsReadOnly(value) : null,
                    WasRecordAdded = WasRecordAdded
                });
                WasRecordAdded = false;
            }
        }

        protected virtual void OnCalculated(CalculatedEventArgs e)
        {
            EventHandler<CalculatedEventArgs> handler = this.Calculated;
            if (handler != null) handler(this, e);
        }
    }
}
