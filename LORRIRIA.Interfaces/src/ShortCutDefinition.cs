using System.Windows.Input;

namespace LORRIRIA.Interfaces
{
  /// <summary>Binds a user action to a key and modifier pair.</summary>
  public class ShortCutDefinition
  {
    public UserActions Action { get; set; }

    public Key Key { get; set; }

    public ShortCutModifiers Modifier { get; set; }

    public bool IsEnabled { get; set; }

    /// <summary>Gets or sets the display name, taken from the action's Description.</summary>
    public string ActionName { get; set; }

    public ShortCutDefinition Clone()
    {
      return (ShortCutDefinition)MemberwiseClone();
    }
  }
}
