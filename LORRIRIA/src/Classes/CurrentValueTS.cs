/*
 * Holds the trade-script item for a current value. The script constructor takes the script text
 * from the caller but fixes the name and display name to the same literal label. ToString returns
 * that name rather than the script, unlike CandleTS. Clone is a shallow copy, and it is complete
 * because every field is an immutable string.
 */
using System;
using LORRIRIA.GlobalSettings;
using LORRIRIA.Helpers;
using System.Windows.Controls;
using System.Windows;

namespace LORRIRIA.Classes
{
    [Serializable]
   public class CurrentValueTS:TradeScriptObjectBase
    {
        private string _name;
        private string _script;
        private string _displayName;

        public override string Script
        {
            get { return _script; }
            set
            {
                _script = value;
            }
        }
        public override string Name
        {
            get { return _name; }
            set
            {
                _name = value;
            }
        }
        public override string DisplayName
        {
            get { return _displayName; }
            set
            {
                _displayName = value;
            }
        }

        public CurrentValueTS(string script)
        {
            _name = "Current value";
            _script = script;
            _displayName = _name;
        }
        /// <summary>
        /// Parameterless constructor for XML serialization; it leaves all three fields as empty
        /// strings, so the fixed label is not set on this path.
        /// </summary>
        public CurrentValueTS()
        {
            _name = string.Empty;
            _script = string.Empty;
            _displayName = string.Empty;
        }
        public override string ToString()
        {
            return _name;
        }


        public override TradeScriptObjectBase Clone()
        {
            CurrentValueTS s = MemberwiseClone() as CurrentValueTS;

            return s;
        }
    }
}
