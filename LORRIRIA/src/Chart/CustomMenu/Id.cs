/*
 * Identifies an item by a Guid paired with a timestamp and converts it to and from text of the
 * form "{guid};date". ToString writes the braced Guid and the round-trip date in invariant
 * culture, and TryParse splits that text on the semicolon and parses both halves back. Equality
 * and hashing use both parts.
 */
using System;
using System.Globalization;

namespace LORRIRIA.Chart.CustomMenu
{
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("{Guid} {Date}")]
    public class Id : IEquatable<Id>
    {
        public Guid Guid { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// Split takes a string array, so the single separator is wrapped here.
        /// </summary>
        private readonly string[] _separators = new[] { Separator };

        public Id() { }

        public Id(Guid guid, DateTime date)
        {
            Guid = guid;
            Date = date;
        }

        public Id(string guid, DateTime date)
            : this(new Guid(guid), date)
        {
        }

        /// <summary>
        /// Throws ArgumentException unless the text has exactly two parts that both parse.
        /// </summary>
        public Id(string id)
        {
            if (!TryParse(id))
                throw new ArgumentException();
        }

        /// <summary>
        /// Unlike the string constructor, a failed parse does not throw: the result keeps the
        /// default Guid and date and so equals Empty.
        /// </summary>
        public static explicit operator Id(string b)
        {
            Id id = new Id();
            id.TryParse(b);
            return id;
        }

        public static explicit operator string(Id b)
        {
            return b.ToString();
        }

        private const string Separator = ";";

        public bool Equals(Id other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Guid.Equals(other.Guid) && Date.Equals(other.Date);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((Id) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (Guid.GetHashCode() * 397) ^ Date.GetHashCode();
            }
        }

        public static Id NewId()
        {
            return new Id { Guid = Guid.NewGuid(), Date = DateTime.Now };
        }

        public bool TryParse(string id)
        {
            // Because empty entries are removed, "a;;b" still gives two parts, while "a;b;c"
            // fails.
            string[] values = id.Split(_separators, StringSplitOptions.RemoveEmptyEntries);
            if (values.Length != 2)
                return false;

            Guid guid;
            if (!Guid.TryParse(values[0], out guid))
                return false;

            DateTime date;
            if (!DateTime.TryParse(values[1], CultureInfo.InvariantCulture,
                                   DateTimeStyles.None, out date))
                return false;
            // Both properties are set only after both halves parse, so a failed call leaves the
            // instance unchanged.
            Guid = guid;
            Date = date;
            return true;
        }

        public override string ToString()
        {
            return Guid.ToString("B") + Separator + Date.ToString("O", CultureInfo.InvariantCulture);
        }

        public static Id Empty = new Id(Guid.Empty, DateTime.MinValue);
    }
}
