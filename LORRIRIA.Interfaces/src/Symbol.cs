using System;

namespace LORRIRIA.Interfaces
{
  /// <summary>A symbol offered by a data feed. Symbols sort by name.</summary>
  public class Symbol : IComparable<Symbol>
  {
    public string Name { get; set; }

    public string Company { get; set; }

    public string DataFeedName { get; set; }

    public bool IsStock { get; set; }

    /// <summary>True when the search text occurs in the symbol's name or company, ignoring case.</summary>
    public static bool PartialSymbolMatchByNameAndCompany(string search, Symbol symbol)
    {
      return Contains(symbol.Name, search) || Contains(symbol.Company, search);
    }

    public int CompareTo(Symbol other)
    {
      return other == null ? 1 : string.CompareOrdinal(Name, other.Name);
    }

    private static bool Contains(string text, string search)
    {
      return text != null && text.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0;
    }
  }
}
