/*
 * Holds a time of day for trade scripts, written as TIME(hh:mm) from Value whenever Script or
 * ToString is read. Value is skipped by XML serialization and travels instead as invariant-culture
 * text in DataString, whose setter parses it back through the Value setter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Xml.Serialization;
using JetBrains.Annotations;
using LORRIRIA.PropertyGrid;

namespace LORRIRIA.Classes {
    [Serializable]
    public class TimeTS : TradeScriptObjectBase, INotifyPropertyChanged {
        private DateTime _value;
        private string _name;

        [DisplayName("")]
        [CustomEditor(typeof(TimePropertyEditor))]
        [XmlIgnore]
        public DateTime Value {
            get {
                return _value;
            }
            set {
                _value = value;
                // Script's setter ignores this assignment. DisplayName keeps the full
                // invariant-culture date and time text.
                Script = value.ToString(CultureInfo.InvariantCulture);
                DisplayName = Script;
                OnPropertyChanged("Script");
                OnPropertyChanged("DisplayName");
            }
        }

        [XmlElement]
        [Browsable(false)]
        public string DataString {
            get { return Value.ToString(CultureInfo.InvariantCulture); }
            // Malformed text makes DateTime.Parse throw a FormatException. Valid text goes through
            // the Value setter, so notifications fire.
            set { Value = DateTime.Parse(value, CultureInfo.InvariantCulture); }
        }

        [Browsable(false)]
        public override string Script {
            get {
                return GetScript();
            }
            set {
            }
        }

        [Browsable(false)]
        public override string Name {
            get { return _name; }
            set { _name = value; }
        }

        [Browsable(false)]
        public override string DisplayName { get; set; }


        public TimeTS(DateTime value) {
            Value = value;
            Name = "Time";
        }

        /// <summary>
        /// Starts at the current local time.
        /// </summary>
        public TimeTS() {
            Value = DateTime.Now;
            Name = "Time";
        }

        public override string ToString() {
            return GetScript();
        }

        private string GetScript() {
            // Writes hours on a 24-hour clock and minutes only. For example, 21:05:30 gives
            // TIME(21:05), and the date and seconds are dropped.
            return string.Format("TIME({0})", Value.ToString("HH:mm"));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocatorAttribute]
        public virtual void OnPropertyChanged(string propertyName) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public override TradeScriptObjectBase Clone() {
            var clone = MemberwiseClone() as TimeTS;
            // The copy gets a DateTime rebuilt from the ticks, which has an unspecified Kind.
            // Assigning it through the setter recomputes DisplayName and notifies the subscribers
            // copied along with the event field.
            clone.Value = new DateTime(Value.Ticks);
            return clone;
        }
    }
}
