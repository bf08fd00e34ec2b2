using System;

namespace LORRIRIA.Interfaces
{
  /// <summary>A pair that XmlSerializer can store, unlike Tuple.</summary>
  [Serializable]
  public class STuple<T1, T2>
  {
    public STuple()
    {
    }

    public STuple(T1 item1, T2 item2)
    {
      Item1 = item1;
      Item2 = item2;
    }

    public T1 Item1 { get; set; }

    public T2 Item2 { get; set; }
  }
}
