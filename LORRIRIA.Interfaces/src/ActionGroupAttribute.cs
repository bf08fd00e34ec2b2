using System;

namespace LORRIRIA.Interfaces
{
  /// <summary>Group under which a UserActions member is listed.</summary>
  [AttributeUsage(AttributeTargets.Field)]
  public class ActionGroupAttribute : Attribute
  {
    public ActionGroupAttribute(string groupName)
    {
      GroupName = groupName;
    }

    public string GroupName { get; private set; }
  }
}
