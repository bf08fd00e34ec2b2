/*
 * Represents a chart indicator as a trade-script call whose text is rebuilt on every read from the
 * indicator type, the series name and Params. Script and DisplayName are computed and their
 * setters ignore input, so InvalidatePropertys must be called after a parameter edit for bound
 * views to reread them. Clone and GetHashCode both walk Params.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using JetBrains.Annotations;
using ModulusFE;
using static ModulusFE.StockChartX_IndicatorsParameters;
using LORRIRIA.Custom_Controls;
using LORRIRIA.Indicators;
using LORRIRIA.PropertyGrid;

namespace LORRIRIA.Classes {
    [Serializable]
    [DisplayName("Indicator")]
    public class IndicatorTS : TradeScriptObjectBase, INotifyPropertyChanged {
        private string _name;

        /// <summary>
        /// Computed by GetScript on every read. Values assigned to it are discarded.
        /// </summary>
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
            get {
                return _name;
            }
            set {
                _name = value;
            }
        }

        [Browsable(false)]
        public override string DisplayName {
            get {
                return GetScript();
            }
            set {
            }
        }

        [DisplayName("")]
        [CustomEditor(typeof(IndicatorPropertyEditor))]
        public List<IndicatorParameterEx> Params { get; set; }

        [Browsable(false)]
        public IndicatorType Type { get; set; }

        [Browsable(false)]
        public string SerieName { get; set; }

        [DisplayName("")]
        [CustomEditor(typeof(SeriesPropertyEditor))]
        public List<SeriesProperty> Series { get; set; }

        public IndicatorTS() {
            Params = new List<IndicatorParameterEx>();
            SerieName = string.Empty;
            Name = string.Empty;
            Type = IndicatorType.None;
            Series = new List<SeriesProperty>();
        }

        /// <summary>
        /// Shared setup for the public constructors. Name is the converted type name followed by
        /// the series name. The given series list is copied, so later changes to the caller's list
        /// do not reach this object, and a null list leaves Series empty.
        /// </summary>
        private IndicatorTS(IndicatorType type, string series, List<SeriesProperty> serieName) {
            Type = type;
            Params = new List<IndicatorParameterEx>();
            SerieName = series;
            Name = IndicatorToTSHelper.ConvertToName(Type) + SerieName;
            Series = new List<SeriesProperty>();
            if(serieName != null) Series.AddRange(serieName);
        }

        public IndicatorTS(IEnumerable<IndicatorParameter> parameters, IndicatorType type, string series, List<SeriesProperty> serieName) : this(type, series, serieName) {
            foreach (var item in parameters) {
                // DataSeries parameters are left out, because the series enters the script through
                // SerieName instead. Every other parameter is copied into a new
                // IndicatorParameterEx.
                if(item.ParameterType != ParameterType.DataSeries)
                    Params.Add(new IndicatorParameterEx { DefaultValue = item.DefaultValue, Name = item.Name, ParameterType = item.ParameterType, ValueType = item.ValueType });
            }
        }

        public IndicatorTS(IEnumerable<IndicatorParameterEx> parameters, IndicatorType type, string series, List<SeriesProperty> serieName) : this(type, series, serieName) {
            // Adds the given objects themselves rather than copies, so outside edits to them show
            // up in the script.
            Params.AddRange(parameters);
        }

        /// <summary>
        /// Writes the converted type, then the series name, then the parameter values between
        /// parentheses, separated by commas. For example, parameters 14 and 2.5 give the prefix and
        /// series followed by "(14,2.5)".
        /// </summary>
        private string GetScript() {
            var builder = new StringBuilder();
            builder.Append(IndicatorToTSHelper.ConvertToScript(Type));
            builder.Append(SerieName);
            builder.Append("(");
            for (int i = 0; i < Params.Count; i++)
            {
                if (i != 0) builder.Append(",");
                if (Params[i].ParameterType == ParameterType.DateInputType ||
                    Params[i].ParameterType == ParameterType.InputType) {
                    // An indicator-type value in an input parameter is written as its code from
                    // MAType. If there is no mapping, nothing is written for it, but the comma
                    // before it is already in place.
                    if (Params[i].DefaultValue is IndicatorType) {
                        string value;
                        if(!IndicatorToTSHelper.MAType.TryGetValue((IndicatorType)Params[i].DefaultValue, out value))
                            continue;
                        builder.Append(value);
                        continue;
                    }
                } 
                // For the four custom types, an empty value is written as "OPEN".
                if(Params[i].ParameterType == ParameterType.Custom3 ||
                   Params[i].ParameterType == ParameterType.Custom4 ||
                   Params[i].ParameterType == ParameterType.Custom5 ||
                   Params[i].ParameterType == ParameterType.Custom6) {
                    builder.Append(string.IsNullOrEmpty(Params[i].DefaultValue.ToString())
                        ? "OPEN"
                        : Params[i].DefaultValue);
                }
                else if (Params[i].DefaultValue is double) {
                    // Doubles use invariant culture, so a decimal point, never a comma, appears
                    // inside the comma-separated list.
                    builder.Append(((double) Params[i].DefaultValue).ToString(System.Globalization.CultureInfo.InvariantCulture));
                } else builder.Append(Params[i].DefaultValue);
            }
            builder.Append(")");
            return builder.ToString();
        }

        public override string ToString() {
            return GetScript();
        }

        /// <summary>
        /// Raises change notices for the computed Script and DisplayName, which do not notify on
        /// their own.
        /// </summary>
        public void InvalidatePropertys() {
            OnPropertyChanged("Script");
            OnPropertyChanged("DisplayName");
        }

        public event PropertyChangedEventHandler PropertyChanged;


        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Params gets freshly cloned parameters, so the copy can be edited on its own. Series is a
        /// new list that holds the same SeriesProperty objects.
        /// </summary>
        public override TradeScriptObjectBase Clone() {
            var clone = MemberwiseClone() as IndicatorTS;
            clone.Params = new List<IndicatorParameterEx>();
            foreach (var item in Params) {
                clone.Params.Add(item.Clone());
            }
            clone.Series = Series == null ? null : new List<SeriesProperty>(Series);
            return clone;
        }

        /// <summary>
        /// Sums 3, seven times the type hash and eleven times each parameter value's hash. String
        /// values are lowercased first, so letter case does not change the result. Because the
        /// terms are added, parameter order does not change it either. SerieName and Series play no
        /// part.
        /// </summary>
        public override int GetHashCode() {
            int result = 3;
            result += 7 * Type.GetHashCode();
            foreach (var item in Params) {
                if(item.DefaultValue is string)
                    result += 11 * ((string)item.DefaultValue).ToLower().GetHashCode();
                else
                    result += 11 * item.DefaultValue.GetHashCode();
            }
            return result;
        }
    }
}
