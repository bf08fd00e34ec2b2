using System;

namespace LORRIRIA.PropertyGrid
{
    /// <summary>
    /// Names the ICustomEditor type that edits a property in place of the grid's default editor.
    /// The grid makes one instance per row with the type's parameterless constructor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CustomEditorAttribute : Attribute
    {
        public CustomEditorAttribute(Type editorType)
        {
            EditorType = editorType;
        }

        public Type EditorType { get; private set; }
    }
}
