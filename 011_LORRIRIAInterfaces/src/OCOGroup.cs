using System.Collections.Generic;

namespace LORRIRIA.Interfaces
{
  /// <summary>A one-cancels-other group: when one of its orders fills or closes, the others are deleted.</summary>
  public class OCOGroup
  {
    public OCOGroup(string id, string description, List<Order> orders)
    {
      ID = id;
      Description = description;
      Orders = orders;
    }

    public string ID { get; private set; }

    public string Description { get; private set; }

    public List<Order> Orders { get; private set; }
  }
}
