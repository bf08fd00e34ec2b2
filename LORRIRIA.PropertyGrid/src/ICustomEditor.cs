using System;
using System.Windows;

namespace LORRIRIA.PropertyGrid
{
    /// <summary>
    /// Builds the grid's default editor for a value: the editor a property of the value's type gets.
    /// An editor built with the UID of a custom editor's row reports its changes to that row.
    /// </summary>
    public delegate FrameworkElement GetDefaulEditor(PropertyItem item);

    /// <summary>
    /// Reads the value of the given type back from an editor that GetDefaulEditor built.
    /// </summary>
    public delegate object GetValueFromEditor(Type type, FrameworkElement editor);

    /// <summary>
    /// Builds the grid's rows for the properties of an object, edited on that object.
    /// </summary>
    public delegate FrameworkElement ParseObject(object value);

    /// <summary>
    /// Editor of one property, named by CustomEditorAttribute. The grid calls GetEditor once with
    /// the property's value and the row's uid, and on every OnDataChanged (and every change of a
    /// default editor built with that uid) writes GetValue() back to the property.
    /// </summary>
    public interface ICustomEditor
    {
        event RoutedEventHandler OnDataChanged;

        FrameworkElement GetEditor(object value, GetDefaulEditor defaulEditor, GetValueFromEditor valueFromEditor, ParseObject parseObject, string uid);

        object GetValue();
    }
}
