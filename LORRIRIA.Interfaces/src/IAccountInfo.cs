using System.Collections.Generic;

namespace LORRIRIA.Interfaces
{
  /// <summary>Live figures of one trading account.</summary>
  public interface IAccountInfo
  {
    string ID { get; }

    string Name { get; }

    double Balance { get; set; }

    double Credit { get; }

    double Equity { get; set; }

    double FreeMargin { get; set; }

    double Leverage { get; }

    double Margin { get; set; }

    double Profit { get; set; }

    List<string> AllowedSymbols { get; set; }

    /// <summary>Re-reads the figures from the account's connection.</summary>
    void InvalidateData();

    /// <summary>Puts the figures back to their starting values.</summary>
    void RefreshToDefault();
  }
}
