/*
 * Holds a trade-script item whose name, script text and display name are plain strings. The name
 * constructor puts the same string in all three, so they stay equal until a setter changes one.
 * ToString returns the script text. Clone makes a shallow copy, which works as a full copy because
 * strings are immutable.
 */
using System;
using LORRIRIA.GlobalSettings;
using LORRIRIA.Helpers;
using System.Windows.Controls;
using System.Windows;

namespace LORRIRIA.Classes
{
    [Serializable]
    public class CandleTS : TradeScriptObjectBase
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
        public override TradeScriptObjectBase Clone()
        {
            CandleTS s = MemberwiseClone() as CandleTS;

            return s;
        }

        public CandleTS(string name)
        {
            _name = name;
            _script = name;
            _displayName = name;
        }

        /// <summary>
        /// Parameterless constructor for XML serialization; it starts all three fields as empty
        /// strings rather than null.
        /// </summary>
        public CandleTS()
        {
            _name = string.Empty;
            _script = string.Empty;
            _displayName = string.Empty;
        }

        public override string ToString()
        {
            return _script;
        }
    }
}
