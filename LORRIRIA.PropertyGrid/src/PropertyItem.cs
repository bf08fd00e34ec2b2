using System;
using System.ComponentModel;

namespace LORRIRIA.PropertyGrid
{
    /// <summary>
    /// One row of the grid: a property of Component, or (built by a custom editor, with only Value
    /// and UID) a value that needs a default editor.
    /// </summary>
    public class PropertyItem
    {
        public object Value { get; set; }

        /// <summary>
        /// Names the grid row that the editor built for this item reports to.
        /// </summary>
        public string UID { get; set; }

        public object Component { get; set; }

        public PropertyDescriptor Descriptor { get; set; }

        public string Category { get; set; }

        public string DisplayName
        {
            get { return Descriptor == null ? string.Empty : Descriptor.DisplayName; }
        }

        public Type PropertyType
        {
            get
            {
                if (Descriptor != null)
                    return Descriptor.PropertyType;
                return Value == null ? typeof(object) : Value.GetType();
            }
        }

        /// <summary>
        /// The ICustomEditor type of CustomEditorAttribute, or null for the default editor.
        /// </summary>
        public Type EditorType
        {
            get
            {
                var attribute = Descriptor == null ? null : (CustomEditorAttribute)Descriptor.Attributes[typeof(CustomEditorAttribute)];
                return attribute == null ? null : attribute.EditorType;
            }
        }

        public T GetAttribute<T>() where T : Attribute
        {
            return Descriptor == null ? null : (T)Descriptor.Attributes[typeof(T)];
        }
    }
}
