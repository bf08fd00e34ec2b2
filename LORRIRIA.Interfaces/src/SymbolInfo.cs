namespace LORRIRIA.Interfaces
{
  /// <summary>Trading properties of a symbol at a broker connection. Two infos with the same values are equal.</summary>
  public class SymbolInfo
  {
    public double ContractSize { get; set; }

    public int Digits { get; set; }

    /// <summary>Gets or sets the smallest price change, e.g. 0.00001.</summary>
    public double Point { get; set; }

    public double MinQuantity { get; set; }

    public double MaxQuantity { get; set; }

    public double StepQuantity { get; set; }

    public override bool Equals(object obj)
    {
      var other = obj as SymbolInfo;
      return other != null && ContractSize == other.ContractSize && Digits == other.Digits && Point == other.Point
             && MinQuantity == other.MinQuantity && MaxQuantity == other.MaxQuantity && StepQuantity == other.StepQuantity;
    }

    public override int GetHashCode()
    {
      return Digits ^ Point.GetHashCode() ^ ContractSize.GetHashCode();
    }
  }
}
