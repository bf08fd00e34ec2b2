/*
 * Describes the settings of a chart indicator (its name, type, time frame, panel, output series,
 * lines and parameters) in a form a property grid can show and edit. The base class holds the
 * shared fields and lists, and each subclass adds a parameter list: IndicatorEx keeps typed
 * IndicatorParameterEx entries, IndicatorEx2 reuses them but hides the time frame from the grid,
 * and ATSIndicator keeps untyped objects. Browsable, DisplayName and CustomEditor attributes
 * decide which properties the grid shows and which editor draws the Series, Lines and Params
 * lists. EqualTo compares two settings objects field by field and element by element in list
 * order, so the same items in another order count as different.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using LORRIRIA.Chart;
using LORRIRIA.Custom_Controls;
using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;
using LORRIRIA.PropertyGrid;
using ModulusFE;

namespace LORRIRIA.Classes
{
    [Serializable]
    public abstract class IndicatorPropertyBase
    {
        [Browsable(false)]
        public string Name { get; set; }

        [Browsable(false)]
        public IndicatorType Type { get; set; }

        [Browsable(false)]
        public string Group { get; set; }

        [Browsable(false)]
        public bool ShowValues { get; set; }
        
        [DisplayName("Time Frame")]
        public virtual IndicatorTimeFrame IndicatorTimeFrame { get; set; }

        [DisplayName("Panel")]
        public virtual IndicatorPanel PanelIndex { get; set; }

        [DisplayName("")]
        [CustomEditor(typeof (SeriesPropertyEditor))]
        public List<SeriesProperty> Series { get; set; }

        [DisplayName("")]
        [CustomEditor(typeof (IndicatorLinePropertyEditor))]
        public List<IndicatorLineProperty> Lines { get; set; }
        

        /// <summary>
        /// Being internal, this constructor keeps types outside this assembly from deriving. It
        /// creates empty Series and Lines lists so every subclass constructor can AddRange into
        /// them at once, and EqualTo can count them without null checks.
        /// </summary>
        internal IndicatorPropertyBase()
        {
            Series = new List<SeriesProperty>();
            Lines = new List<IndicatorLineProperty>();
        }

        /// <summary>
        /// Returns true only when name, type, time frame and panel match and both Series and Lines
        /// have equal counts and pairwise-equal items at each index. propertyBase must be non-null
        /// because its members are read directly. Equals(object, object) is used, so two null names
        /// count as equal.
        /// </summary>
        public virtual bool EqualTo(IndicatorPropertyBase propertyBase)
        {
            if (!Equals(Name, propertyBase.Name))
            {
                return false;
            }

            if (!Equals(Type, propertyBase.Type))
            {
                return false;
            }

            if (!Equals(IndicatorTimeFrame, propertyBase.IndicatorTimeFrame))
            {
                return false;
            }

            if (!Equals(PanelIndex, propertyBase.PanelIndex))
            {
                return false;
            }

            // Comparing counts first keeps the index loop below from reading past the end of the
            // shorter list.
            if (this.Series.Count != propertyBase.Series.Count)
            {
                return false;
            }

            for (int i = 0; i < this.Series.Count; i++)
            {
                SeriesProperty series = this.Series[i];
                SeriesProperty otherSeries = propertyBase.Series[i];
                if (!series.EqualTo(otherSeries))
                {
                    return false;
                }
            }

            if (this.Lines.Count != propertyBase.Lines.Count)
            {
                return false;
            }

            for (int i = 0; i < this.Lines.Count; i++)
            {
                var line = this.Lines[i];
                var otherLine = propertyBase.Lines[i];
                if (!line.EqualTo(otherLine))
                {
                    return false;
                }
            }

            return true;
        }
    }

    [Serializable]
    [DisplayName("Settings")]
    public class IndicatorEx : IndicatorPropertyBase
    {
        [DisplayName("")]
        [CustomEditor(typeof(IndicatorPropertyEditor))]
        public List<IndicatorParameterEx> Params { get; set; }

        /// <summary>
        /// An object built this way starts with an empty name and the Error type until its
        /// properties are set. XML deserialization needs this public parameterless constructor.
        /// </summary>
        public IndicatorEx()
        {
            Params = new List<IndicatorParameterEx>();
            Name = string.Empty;
            Type = IndicatorType.Error;
        }

        internal IndicatorEx(string name, IndicatorType type, IEnumerable<SeriesProperty> series)
            : this()
        {
            Name = name;
            Type = type;
            Series.AddRange(series);
        }

        /// <summary>
        /// Copies each library parameter description into a new IndicatorParameterEx, taking its
        /// default value, name, parameter type and value type. The chained constructors have
        /// already set the name, the type and the series.
        /// </summary>
        public IndicatorEx(IEnumerable<StockChartX_IndicatorsParameters.IndicatorParameter> parameters, string name, IndicatorType type,
            IEnumerable<SeriesProperty> series)
            : this(name, type, series)
        {
            foreach (var parameter in parameters)
            {
                Params.Add(new IndicatorParameterEx()
                {
                    DefaultValue = parameter.DefaultValue,
                    Name = parameter.Name,
                    ParameterType = parameter.ParameterType,
                    ValueType = parameter.ValueType
                });
            }
        }

        /// <summary>
        /// Adds the given IndicatorParameterEx instances themselves rather than copies, so later
        /// edits to DefaultValue through this object also show up in the caller's instances.
        /// </summary>
        public IndicatorEx(IEnumerable<IndicatorParameterEx> parameters, string name, IndicatorType type,
            IEnumerable<SeriesProperty> series)
            : this(name, type, series)
        {
            Params.AddRange(parameters);
        }

        /// <summary>
        /// Returns false for any argument that is not an IndicatorEx: an IndicatorEx2 passes, an
        /// ATSIndicator does not. It then compares Params pairwise by index before passing to the
        /// base comparison of the shared fields.
        /// </summary>
        public override bool EqualTo(IndicatorPropertyBase propertyBase)
        {
            IndicatorEx temp = propertyBase as IndicatorEx;
            if (temp == null)
            {
                return false;
            }

            if (this.Params.Count != temp.Params.Count)
            {
                return false;
            }

            for (int i = 0; i < Params.Count; i++)
            {
                var parameter = this.Params[i];
                var otherParameter = temp.Params[i];

                if (!parameter.EqualTo(otherParameter))
                {
                    return false;
                }
            }

            return base.EqualTo(propertyBase);
        }
    }

    [Serializable]
    [DisplayName("Settings")]
    public class IndicatorEx2 : IndicatorEx
    {
        /// <summary>
        /// Overrides only to add Browsable(false), which hides the time frame from the grid for
        /// this type. The value is kept in this override's own backing field.
        /// </summary>
        [DisplayName("Time Frame")]
        [Browsable(false)]
        public override IndicatorTimeFrame IndicatorTimeFrame { get; set; }

        public IndicatorEx2()
        {
        }

        internal IndicatorEx2(string name, IndicatorType type, IEnumerable<SeriesProperty> series)
            : base(name, type, series)
        {
        }

        public IndicatorEx2(IEnumerable<StockChartX_IndicatorsParameters.IndicatorParameter> parameters, string name,
            IndicatorType type,
            IEnumerable<SeriesProperty> series)
            : base(parameters, name, type, series)
        {
        }

        public IndicatorEx2(IEnumerable<IndicatorParameterEx> parameters, string name, IndicatorType type,
            IEnumerable<SeriesProperty> series)
            : base(parameters, name, type, series)
        {
        }
    }

    /// <summary>
    /// Unlike the other settings classes, it has no Serializable attribute and stores its
    /// parameters as plain objects hidden from the grid. With Params and the time frame hidden, the
    /// grid shows only Panel, Series and Lines.
    /// </summary>
    [DisplayName("ATS Indicator")]
    public class ATSIndicator : IndicatorPropertyBase
    {
        [Browsable(false)]
        public List<object> Params { get; set; }

        [Browsable(false)]
        public override IndicatorTimeFrame IndicatorTimeFrame { get; set; }

        /// <summary>
        /// The base constructor runs first, so Series already exists when the given series are
        /// appended.
        /// </summary>
        internal ATSIndicator(string name, IndicatorType type,
            IEnumerable<SeriesProperty> series)
        {
            Params = new List<object>();
            Name = name;
            Type = type;
            Series.AddRange(series);
        }

        /// <summary>
        /// Adds the given objects as they are, keeping their order.
        /// </summary>
        public ATSIndicator(IEnumerable<object> parameters, string name, IndicatorType type, IEnumerable<SeriesProperty> series)
            : this(name, type, series)
        {
            Params.AddRange(parameters);
        }
    }

    /// <summary>
    /// A single named indicator parameter: its default value (which the editor also overwrites with
    /// the edited value), its library parameter category and the runtime type of the value.
    /// </summary>
    [Serializable]
    public class IndicatorParameterEx : IDeepClone<IndicatorParameterEx>
    {
        public string Name { get; set; }
        public object DefaultValue { get; set; }
        public ModulusFE.ParameterType ParameterType { get; set; }

        /// <summary>
        /// XmlSerializer cannot write System.Type, so the type is skipped here and round-tripped
        /// through ValueTypeName instead.
        /// </summary>
        [XmlIgnore]
        public Type ValueType { get; set; }

        /// <summary>
        /// Writes the assembly-qualified name on save and resolves it with Type.GetType on load. If
        /// the name cannot be resolved, Type.GetType yields null and ValueType becomes null.
        /// </summary>
        public string ValueTypeName
        {
            get { return ValueType.AssemblyQualifiedName; }
            set { ValueType = Type.GetType(value); }
        }

        public IndicatorParameterEx()
        {
            this.Name = string.Empty;
            this.DefaultValue = null;
            this.ParameterType = ModulusFE.ParameterType.Symbol;
            this.ValueType = null;
        }

        /// <summary>
        /// MemberwiseClone is shallow: the copy shares the same DefaultValue object and Type
        /// reference with the original.
        /// </summary>
        public IndicatorParameterEx Clone()
        {
            return MemberwiseClone() as IndicatorParameterEx;
        }

        /// <summary>
        /// Compares with Equals(object, object), so boxed values compare by value. For example, a
        /// boxed int 14 equals another boxed int 14, but a boxed int 14 does not equal a boxed
        /// double 14.0.
        /// </summary>
        public bool EqualTo(IndicatorParameterEx parameter)
        {
            if (!Equals(Name, parameter.Name))
            {
                return false;
            }

            if (!Equals(DefaultValue, parameter.DefaultValue))
            {
                return false;
            }

            if (!Equals(ParameterType, parameter.ParameterType))
            {
                return false;
            }

            if (!Equals(ValueType, parameter.ValueType))
            {
                return false;
            }

            return true;
        }
    }
}
