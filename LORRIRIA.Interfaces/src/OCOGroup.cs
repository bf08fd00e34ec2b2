using System.Collections.Generic;

namespace LORRIRIA.Interfaces
{
  /// <summary>A one-cancels-other group: when one of its orders fills or closes, the others are deleted.</summary>
  public class OCOGroup
  {
    /// <param name="description">The unique name that OCOManager generates; it is also the group's ID.</param>
    public OCOGroup(string description, string title, List<Order> orders)
    {
      Description = description;
      Title = title;
      Orders = orders;
    }

    public string ID { get { return Description; } }

    public string Description { get; private set; }

    public string Title { get; private set; }

    public List<Order> Orders { get; private set; }
  }
}
