using System;

namespace LORRIRIA.Interfaces
{
  /// <summary>Event arguments of IShortCutManager.OnAction.</summary>
  public class UserActionArgs : EventArgs
  {
    public UserActionArgs(UserActions userActions, object invoker)
    {
      UserActions = userActions;
      Invoker = invoker;
    }

    public UserActions UserActions { get; private set; }

    /// <summary>Gets the object that caught the key, as passed to DoAction.</summary>
    public object Invoker { get; private set; }
  }
}
