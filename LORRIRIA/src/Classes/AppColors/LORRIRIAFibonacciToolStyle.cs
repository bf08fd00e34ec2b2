/*
 * Style for a Fibonacci retracement tool that holds one colour per level and an Extended flag with
 * change notification. LORRIRIAFiboLevels implements ICustomTypeDescriptor, so a property editor
 * gets one Color entry per list item, labelled Level 1, Level 2 and so on. Each entry reads and
 * writes through a LevelProperty built on closures over the list index. The style starts from the
 * eleven colours of CreateDefault. ApplyOldSettings applies the base settings first, then replaces
 * Extended and Levels from a LORRIRIAFibonacciToolSettings object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using System.Xml.Serialization;
using JetBrains.Annotations;
using LORRIRIA.PropertyGrid;

namespace LORRIRIA.Classes.AppColors
{
    /// <summary>
    /// Style for the LORRIRIA Fibonacci retracement tool; colours per level only, no values, plus an
    /// Extended flag.
    /// </summary>
    [Serializable]
    [DisplayName("Fibonacci Retracements LORRIRIA Style")]
    public class LORRIRIAFibonacciToolStyle : FontSizeLineStyle, IExtendedLineStyle
    {
        private bool _Extended;

        public override Color Color { get => base.Color; set => base.Color = value; }

        public override uint Thickness
        {
            get { return base.Thickness; }
            set { base.Thickness = value; }
        }

        public override int FontSize
        {
            get { return base.FontSize; }
            set { base.FontSize = value; }
        }

        public override ModulusFE.LinePattern Pattern
        {
            get { return base.Pattern; }
            set { base.Pattern = value; }
        }

        public override double Opacity
        {
            get { return base.Opacity; }
            set { base.Opacity = value; }
        }

        [DisplayName("Extended")]
        public virtual bool Extended
        {
            get { return _Extended; }
            set
            {
                // Equal values return early, so a no-op assignment raises no PropertyChanged.
                if (value.Equals(_Extended))
                {
                    return;
                }
                _Extended = value;
                OnPropertyChanged("Extended");
            }
        }

        /// <summary>
        /// Levels are listed in the editor as nested entries supplied through LORRIRIAFiboLevels'
        /// type descriptor.
        /// </summary>
        [Category("Levels")]
        [AggregateObject]
        public LORRIRIAFiboLevels Levels { get; set; }

        public LORRIRIAFibonacciToolStyle()
        {
            // Each style gets its own new list of eleven levels.
            Levels = LORRIRIAFiboLevels.CreateDefault();
            // _Extended already starts false, so this call returns early in the setter and raises
            // no notification.
            Extended = false;
        }

        public override void ApplyOldSettings(BaseStyleSetting oldSet)
        {
            base.ApplyOldSettings(oldSet);
            // Any other settings type leaves Extended and Levels at their current values.
            if (oldSet is LORRIRIAFibonacciToolSettings)
            {
                var old = (LORRIRIAFibonacciToolSettings) oldSet;
                Extended = old.Extended;
                // Levels is an auto-property, so this stores whatever object old.Levels returns
                // and, unlike Extended above, raises no change notification.
                Levels = old.Levels;
            }
        }

    }

    /// <summary>
    /// Holds the per-level colours and describes itself through ICustomTypeDescriptor. As a result,
    /// TypeDescriptor-based editors get one Color property per level instead of the List itself.
    /// </summary>
    [Serializable]
    public class LORRIRIAFiboLevels : ICustomTypeDescriptor
    {
        [Serializable]
        public class LORRIRIALevel
        {
            public Color Color { get; set; }

            /// <summary>
            /// Returns a new level with the same colour; Color is a struct, so the copy does not
            /// change with the original.
            /// </summary>
            public LORRIRIAFiboLevels.LORRIRIALevel DeepClone()
            {
                return new LORRIRIAFiboLevels.LORRIRIALevel()
                {
                    Color = Color
                };
            }
        }


        /// <summary>
        /// GetProperties, GetColor and SetColor all index into this list, so it must be non-null
        /// before the descriptor is queried.
        /// </summary>
        public List<LORRIRIALevel> Levels { get; set; }

        AttributeCollection ICustomTypeDescriptor.GetAttributes()
        {
            return AttributeCollection.Empty;
        }

        string ICustomTypeDescriptor.GetClassName()
        {
            // Reports the full name of FiboLevels, not of this type.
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
            // Unlike the parameterless overload, which returns an empty collection, this filtered
            // overload returns null.
            return null;
        }

        /// <summary>
        /// Builds a new descriptor per level on every call, so the count follows the current list.
        /// With the eleven default levels this gives eleven properties, all named "Color". Their
        /// display names run from "Level 1" for index 0 to "Level 11" for index 10.
        /// </summary>
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            var props = new List<PropertyDescriptor>();
            for (int i = 0; i < Levels.Count; i++)
            {
                // Copies the loop variable so each closure keeps its own index; capturing i
                // directly would let every lambda see the final value of i, which equals
                // Levels.Count.
                int ind = i;
                props.Add(new LevelProperty<Color>("Color",
                    new Attribute[] {new DisplayNameAttribute("Level " + (i + 1))},
                    () => GetColor(ind), c => SetColor(ind, c)));
            }
            return new PropertyDescriptorCollection(props.ToArray());
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            // Ignores the attribute filter and returns the full per-level list.
            return ((ICustomTypeDescriptor)this).GetProperties();
        }

        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            // Each LevelProperty ignores its component argument and acts on this instance through
            // its closures.
            return this;
        }

        /// <summary>
        /// An index outside the current list throws ArgumentOutOfRangeException, which includes a
        /// descriptor built before the list shrank.
        /// </summary>
        Color GetColor(int i)
        {
            return Levels[i].Color;
        }

        void SetColor(int i, Color value)
        {
            // LORRIRIALevel is a class, so this changes the level object held in the list
            // directly.
            Levels[i].Color = value;
        }

        /// <summary>
        /// Property descriptor that holds no value itself: reads and writes go to the given
        /// closures, and callers' component argument is never used.
        /// </summary>
        public class LevelProperty<T> : PropertyDescriptor
        {
            readonly Attribute[] _attrs;
            readonly Func<T> _getValue;
            readonly Action<T> _setValue;

            public LevelProperty([NotNull] string name, Attribute[] attrs, [NotNull] Func<T> getValue, Action<T> setValue)
                : base(name, attrs)
            {
                _attrs = attrs;
                _getValue = getValue;
                _setValue = setValue;
            }

            public override bool CanResetValue(object component)
            {
                return false;
            }

            public override object GetValue(object component)
            {
                return _getValue();
            }

            public override void ResetValue(object component)
            {
            }

            public override void SetValue(object component, object value)
            {
                // Casts the boxed value to T, so a value of another type throws
                // InvalidCastException.
                _setValue((T)value);
            }

            public override bool ShouldSerializeValue(object component)
            {
                // Reports every value as not needing to be persisted.
                return false;
            }

            public override Type ComponentType => typeof(LORRIRIAFiboLevels);
            /// <summary>
            /// A descriptor built without a setter reports itself read-only.
            /// </summary>
            public override bool IsReadOnly => _setValue == null;
            public override Type PropertyType => typeof(T);
        }

        /// <summary>
        /// Builds a new list of eleven levels on each call, so styles never share one. Levels 4 to
        /// 7 share one colour, and levels 8 to 11 repeat the colours of levels 1 to 4.
        /// </summary>
        public static LORRIRIAFiboLevels CreateDefault()
        {
            return new LORRIRIAFiboLevels()
            {
                Levels = new List<LORRIRIALevel>()
                {
                    new LORRIRIALevel
                    {
                        Color = System.Windows.Media.Color.FromArgb(255, 12, 12, 12)
                    },
                    new LORRIRIALevel()
                    {
                        Color = System.Windows.Media.Color.FromArgb(255, 0, 176, 80)
                    },
                    new LORRIRIALevel()
                    {
                        Color = Colors.Blue
                    },
                    new LORRIRIALevel()
                    {
                        Color = System.Windows.Media.Color.FromArgb(255, 255, 0, 0)
                    },
                    new LORRIRIALevel()
                    {
                        Color = System.Windows.Media.Color.FromArgb(255, 255, 0, 0)
                    },
                    new LORRIRIALevel()
                    {
                        Color = System.Windows.Media.Color.FromArgb(255, 255, 0, 0)
                    },
                    new LORRIRIALevel()
                    {
                        Color = System.Windows.Media.Color.FromArgb(255, 255, 0, 0)
                    },
                    new LORRIRIALevel
                    {
                        Color = System.Windows.Media.Color.FromArgb(255, 12, 12, 12)
                    },
                    new LORRIRIALevel()
                    {
                        Color = System.Windows.Media.Color.FromArgb(255, 0, 176, 80)
                    },
                    new LORRIRIALevel()
                    {
                        Color = Colors.Blue
                    },
                    new LORRIRIALevel()
                    {
                        Color = System.Windows.Media.Color.FromArgb(255, 255, 0, 0)
                    },
                }
            };
        }
    }
}
