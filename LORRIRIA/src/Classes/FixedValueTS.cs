/*
 * Wraps a constant number as a trade-script object whose script text is that number written with
 * invariant culture. Setting Value is the only path that updates Script and DisplayName, so the
 * two stay in step with the number and listeners hear of all three changes.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using JetBrains.Annotations;

namespace LORRIRIA.Classes {
    [Serializable]
    public class FixedValueTS : TradeScriptObjectBase, INotifyPropertyChanged {
        private double _value;
        private string _name;
        private string _script;

        public double Value {
            get {
                return _value;
            }
            set {
                // Script and DisplayName are rewritten from the number. For example, 1.5 gives
                // "1.5" in any culture, so the script never gets a comma as its decimal separator.
                _value = value;
                Script = value.ToString(CultureInfo.InvariantCulture);
                DisplayName = Script;
                OnPropertyChanged("Value");
                OnPropertyChanged("Script");
                OnPropertyChanged("DisplayName");
            }
        }

        [Browsable(false)]
        public override string Script {
            get {
                return _script;
            }
            set {
                _script = value;
            }
        }

        [Browsable(false)]
        public override string Name {
            get {
                return _name;
            }
            set {
                _name = value;
            }
        }

        [Browsable(false)]
        public override string DisplayName { get; set; }


        public FixedValueTS(double value) {
            Value = value;
            Name = "Fixed Value";
        }

        public FixedValueTS() {
            Value = 0;
            Name = "Fixed Value";
        }

        /// <summary>
        /// Returns the stored script text, which is the string the last Value assignment produced.
        /// </summary>
        public override string ToString() {
            return _script;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        public virtual void OnPropertyChanged(string propertyName) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A shallow copy is enough because the fields are a double and strings. The event field is
        /// copied too, so the clone keeps the same PropertyChanged subscribers.
        /// </summary>
        public override TradeScriptObjectBase Clone() {
            return MemberwiseClone() as FixedValueTS;
        }
    }
}
