/*
 * Describes a time frame as a periodicity plus an interval, with a display text. ToString returns
 * that text, and equality compares only periodicity and interval, so two entries with different
 * descriptions are still equal.
 */
using System;

namespace LORRIRIA.Chart.TimeframeOverlay
{
    public class TFDescription
    {
        public LORRIRIA.Interfaces.EPeriodicity Periodicity { get; private set; }

        public Int32 Interval { get; private set; }

        public String Description { get; private set; }

        public TFDescription(LORRIRIA.Interfaces.EPeriodicity periodicity, Int32 interval, String description)
        {
            this.Periodicity = periodicity;
            this.Interval = interval;
            this.Description = description;
        }

        public override string ToString()
        {
            return this.Description;
        }

        public override bool Equals(object obj)
        {
            TFDescription description = obj as TFDescription;
            if (description == null) return false;
            return description.Interval == this.Interval && description.Periodicity == this.Periodicity;
        }
    }
}
