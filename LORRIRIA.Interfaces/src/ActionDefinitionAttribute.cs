/*
 * Marks a UserActions field with its default modifier and key and an IsEnabled flag that is false
 * unless given; all three are set once in the constructor.
 */
using System;
using System.Windows.Input;

namespace LORRIRIA.Interfaces
{
  /// <summary>Default shortcut of a UserActions member.</summary>
  [AttributeUsage(AttributeTargets.Field)]
  public class ActionDefinitionAttribute : Attribute
  {
    public ActionDefinitionAttribute(ShortCutModifiers modifier, Key key, bool isEnabled = false)
    {
      Modifier = modifier;
      Key = key;
      IsEnabled = isEnabled;
    }

    public ShortCutModifiers Modifier { get; private set; }

    public Key Key { get; private set; }

    public bool IsEnabled { get; private set; }
  }
}
