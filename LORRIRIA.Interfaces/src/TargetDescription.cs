using System.Collections.Generic;
using System.ComponentModel;
using JetBrains.Annotations;

namespace LORRIRIA.Interfaces
{
  /// <summary>
  /// One target of a multi-target order: its share of the amount and its own stop-loss and take-profit.
  /// Margins are in pips of Points * 10 from LastPrice.
  /// </summary>
  public class TargetDescription : INotifyPropertyChanged
  {
    private decimal _amount;
    private int _counter;
    private double _lastPrice;
    private double _points;
    private EOrderSide _side;
    private decimal _sl;
    private decimal _tp;
    private decimal _slMargin;
    private decimal _tpMargin;
    private decimal _slConditionPrice;
    private decimal _tpConditionPrice;
    private ETrailingType _slTrailigType;
    private ETrailingType _tpTrailigType;
    private decimal _slTrailingStop;
    private decimal _tpTrailingStop;
    private bool _useSL;
    private bool _useTP;

    public decimal Amount { get { return _amount; } set { Set(ref _amount, value, "Amount"); } }

    /// <summary>Gets or sets the target's number, counted from 1.</summary>
    public int Counter { get { return _counter; } set { Set(ref _counter, value, "Counter"); } }

    public double LastPrice { get { return _lastPrice; } set { Set(ref _lastPrice, value, "LastPrice", true); } }

    /// <summary>Gets or sets the symbol's point size.</summary>
    public double Points { get { return _points; } set { Set(ref _points, value, "Points", true); } }

    public EOrderSide Side { get { return _side; } set { Set(ref _side, value, "Side", true); } }

    public decimal SL { get { return _sl; } set { Set(ref _sl, value, "SL"); } }

    public decimal TP { get { return _tp; } set { Set(ref _tp, value, "TP"); } }

    public decimal SLMargin { get { return _slMargin; } set { Set(ref _slMargin, value, "SLMargin", true); } }

    public decimal TPMargin { get { return _tpMargin; } set { Set(ref _tpMargin, value, "TPMargin", true); } }

    /// <summary>Gets the stop-loss price SLMargin pips away from LastPrice, against the order's side.</summary>
    public decimal SLValue
    {
      get { return Side == EOrderSide.Buy ? (decimal)LastPrice - SLMargin * Pip : (decimal)LastPrice + SLMargin * Pip; }
    }

    /// <summary>Gets the take-profit price TPMargin pips away from LastPrice, with the order's side.</summary>
    public decimal TPValue
    {
      get { return Side == EOrderSide.Buy ? (decimal)LastPrice + TPMargin * Pip : (decimal)LastPrice - TPMargin * Pip; }
    }

    /// <summary>Gets or sets the price the stop-loss is checked against: LastPrice for the first target, the previous target's SL for the others.</summary>
    public decimal SLConditionPrice { get { return _slConditionPrice; } set { Set(ref _slConditionPrice, value, "SLConditionPrice"); } }

    public decimal TPConditionPrice { get { return _tpConditionPrice; } set { Set(ref _tpConditionPrice, value, "TPConditionPrice"); } }

    public ETrailingType SLTrailigType { get { return _slTrailigType; } set { Set(ref _slTrailigType, value, "SLTrailigType"); } }

    public ETrailingType TPTrailigType { get { return _tpTrailigType; } set { Set(ref _tpTrailigType, value, "TPTrailigType"); } }

    /// <summary>Gets or sets the trailing margin used with ETrailingType.Stop.</summary>
    public decimal SLTrailingStop { get { return _slTrailingStop; } set { Set(ref _slTrailingStop, value, "SLTrailingStop"); } }

    public decimal TPTrailingStop { get { return _tpTrailingStop; } set { Set(ref _tpTrailingStop, value, "TPTrailingStop"); } }

    public bool UseSL { get { return _useSL; } set { Set(ref _useSL, value, "UseSL"); } }

    public bool UseTP { get { return _useTP; } set { Set(ref _useTP, value, "UseTP"); } }

    /// <summary>Gets or sets the format string for showing prices.</summary>
    public string StringFormat { get; set; }

    private decimal Pip
    {
      get { return (decimal)Points * 10; }
    }

    /// <summary>Copies the values; the copy has no PropertyChanged subscribers.</summary>
    public TargetDescription Clone()
    {
      var clone = (TargetDescription)MemberwiseClone();
      clone.PropertyChanged = null;
      return clone;
    }

    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;

    private void Set<T>(ref T field, T value, string propertyName, bool valuesChange = false)
    {
      if (EqualityComparer<T>.Default.Equals(field, value)) return;
      field = value;
      OnPropertyChanged(propertyName);
      if (!valuesChange) return;
      OnPropertyChanged("SLValue");
      OnPropertyChanged("TPValue");
    }

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged(string propertyName)
    {
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
  }
}
