/*
 * Keeps a list of levels, each with an in-use flag, a numeric value and a color, and presents them
 * to a property grid through ICustomTypeDescriptor instead of as ordinary properties.
 * GetProperties builds three LevelProperty descriptors per level. Their getter and setter
 * delegates close over the level index and call the protected Get and Set helpers, which index
 * straight into Levels. The grid therefore sees a flat list of rows, and edits land in the Level
 * objects held by the list. XmlInclude lets an XmlSerializer handle FiboArcLevels instances where
 * a FiboLevels is declared.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using System.Collections.Generic;
using System.Xml.Serialization;
using JetBrains.Annotations;
using LORRIRIA.PropertyGrid;

namespace LORRIRIA.Classes.AppColors
{
    [Serializable]
    [XmlInclude(typeof(FiboArcLevels))]
    public class FiboLevels : ICustomTypeDescriptor
    {
        /// <summary>
        /// This must be non-null before a grid asks for properties, because GetProperties reads
        /// Levels.Count.
        /// </summary>
        public List<Level> Levels { get; set; }
        [Serializable]
        public class Level
        {
            public bool IsUsed { get; set; }

            public virtual double Value { get; set; }

            public Color Color { get; set; }

            /// <summary>
            /// Copies the three members into a new Level; Color is a struct, so the copy holds its
            /// own color value.
            /// </summary>
            public Level DeepClone()
            {
                return new Level
                {
                    IsUsed = IsUsed,
                    Value = Value,
                    Color = Color
                };
            }
        }
        /// <summary>
        /// A descriptor that ignores the component passed to it and reads or writes through the
        /// delegates given at construction, so each instance is bound to one level slot.
        /// </summary>
        public class LevelProperty<T> : PropertyDescriptor
        {
            readonly Attribute[] _attrs;
            private readonly Func<T> _getValue;
            private readonly Action<T> _setValue;

            /// <summary>
            /// A null setValue makes the descriptor read-only through IsReadOnly; attrs becomes the
            /// descriptor's attribute set.
            /// </summary>
            public LevelProperty([NotNull]string name, Attribute[] attrs, [NotNull] Func<T> getValue, Action<T> setValue)
                : base(name, attrs)
            {
                _attrs = attrs;
                _getValue = getValue;
                _setValue = setValue;
            }

            /// <summary>
            /// Reset is not supported: CanResetValue returns false and ResetValue does nothing.
            /// </summary>
            public override bool CanResetValue(object component)
            {
                return false;
            }

            public override object GetValue(object component)
            {
                // The component argument is ignored; the value always comes from the captured
                // getter.
                return _getValue();
            }

            public override void ResetValue(object component)
            {
            }

            public override void SetValue(object component, object value)
            {
                // The cast to T throws InvalidCastException if the grid passes a value of another
                // type.
                _setValue((T)value);
            }

            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }

            public override Type ComponentType
            {
                get { return typeof(FiboLevels); }
            }

            public override bool IsReadOnly
            {
                get { return _setValue==null; }
            }

            public override Type PropertyType
            {
                get { return typeof(T); }
            }
        }
        #region ICustomTypeDescriptor implementation

        AttributeCollection ICustomTypeDescriptor.GetAttributes()
        {
            return AttributeCollection.Empty;
        }

        string ICustomTypeDescriptor.GetClassName()
        {
            return typeof(FiboLevels).FullName;
        }

        string ICustomTypeDescriptor.GetComponentName()
        {
            return null;
        }

        TypeConverter ICustomTypeDescriptor.GetConverter()
        {
            return new TypeConverter();
        }

        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        {
            return null;
        }

        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        {
            return null;
        }

        object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
        {
            return null;
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return EventDescriptorCollection.Empty;
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
        {
            return null;
        }

        /// <summary>
        /// For each level index, three rows are added. The first is a bool "Use" labelled with the
        /// one-based number, so index 0 shows as "Level 1". The other two are a double "Val" and a
        /// Color "Color", both with empty labels. Ten levels give 30 descriptors.
        /// </summary>
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            var items = new List<PropertyDescriptor>();

            for(var i=0;i<Levels.Count;i++)
            {
                // A for-loop variable is one variable shared by every iteration, so lambdas
                // capturing i would all see Levels.Count after the loop; copying to ind gives each
                // closure its own index.
                var ind = i;
                items.Add(new LevelProperty<bool>(
                    "Use",
                    new Attribute[] { new DisplayNameAttribute("Level " + (i + 1)) },
                    () => GetIsUsed(ind),
                    (b) => SetIsUsed(ind, b)));

                // The editor range is 0 to 100 when the runtime type is named FiboArcLevels and
                // -100 to 100 otherwise, with a step of 0.001 and three decimals shown; for
                // example, .786 displays as 0.786.
                items.Add(new LevelProperty<double>(
                    "Val",
                    new Attribute[] { new DisplayNameAttribute(""),
                    new NumericUpDownAttribute(GetType().Name == "FiboArcLevels"? 0: -100,100,.001), /*MinMax settings*/
                    new StringFormatAttribute("F3")},
                    () => GetValue(ind),
                    (b) => SetValue(ind, b)));
                
                items.Add(new LevelProperty<Color>(
                    "Color",
                    new Attribute[] { new DisplayNameAttribute("")},
                    () => GetColor(ind),
                    (b) => SetColor(ind, b)));
            }

            return new PropertyDescriptorCollection(items.ToArray());
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            // The attribute filter is ignored, and the full set is returned.
            return ((ICustomTypeDescriptor)this).GetProperties();
        }

        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            // Every descriptor reads from this object, so the owner reported to the grid is always
            // this instance.
            return this;
        }

        #endregion

        #region Methods

        /// <summary>
        /// These helpers assume 0 &lt;= i &lt; Levels.Count; an index outside that range throws
        /// from the List indexer.
        /// </summary>
        protected bool GetIsUsed(int i)
        {
            return Levels[i].IsUsed;
        }

        protected void SetIsUsed(int i, bool value)
        {
            Levels[i].IsUsed = value;
        }

        protected double GetValue(int i)
        {
            return Levels[i].Value;
        }

        protected void SetValue(int i, double value)
        {
            Levels[i].Value = value;
        }

        protected Color GetColor(int i)
        {
            return Levels[i].Color;
        }

        protected void SetColor(int i, Color value)
        {
            Levels[i].Color = value;
        }

        public static FiboLevels CreateDefault()
        {
            // Builds a new list on each call, so styles created from it never share levels. It
            // holds ten levels, all in use: 1, .86, .786, .618, .5, .382 and 0, then 1.18, 1.27
            // and 1.618 beyond the 0..1 span.
            return new FiboLevels
            {
                Levels =
                    new List<Level>
                        {
                            new Level {IsUsed = true, Color = Color.FromArgb(255, 12, 12, 12), Value = 1},
                            new Level
                                {IsUsed = true, Color = Color.FromArgb(255, 0, 176, 80), Value = .86},
                            new Level
                                {IsUsed = true, Color = Color.FromArgb(255, 0, 176, 240), Value = .786},
                            new Level {IsUsed = true, Color = Color.FromArgb(255, 255, 0, 0), Value = .618},
                            new Level {IsUsed = true, Color = Color.FromArgb(255, 255, 0, 0), Value = .5},
                            new Level {IsUsed = true, Color = Color.FromArgb(255, 255, 0, 0), Value = .382},
                            new Level {IsUsed = true, Color = Color.FromArgb(255, 12, 12, 12), Value = 0},
                            new Level
                                {IsUsed = true, Color = Color.FromArgb(255, 0, 176, 80), Value = 1.18},
                            new Level
                                {IsUsed = true, Color = Color.FromArgb(255, 0, 176, 240), Value = 1.27},
                            new Level {IsUsed = true, Color = Color.FromArgb(255, 255, 0, 0), Value = 1.618}
                        }
            };
        }
        #endregion
    }
}
