using System;

namespace LORRIRIA.Interfaces.EconomicCalendar
{
  /// <summary>The country (place of origin) of an Economic Calendar event. </summary>
  [Serializable]
  public class ECCountry
  {
    /// <summary>Gets or sets the currency of the country, ex. "USD". </summary>
    public string Currency { get; set; }

    /// <summary>Gets or sets the full name of the country. </summary>
    public string FullName { get; set; }

    /// <summary>Gets or sets the country code, ex. "US". </summary>
    public string ShortName { get; set; }

    /// <summary>Gets or sets the country whose flag is shown; null when none is set or ShortName names no known country. </summary>
    public ECCountryCode? Flag { get; set; }

    /// <summary>Sets Flag from ShortName. </summary>
    public void SetFlagByCountry()
    {
      ECCountryCode code;
      Flag = Enum.TryParse(ShortName, true, out code) ? code : (ECCountryCode?)null;
    }
  }
}
