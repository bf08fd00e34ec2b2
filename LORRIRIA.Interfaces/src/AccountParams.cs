using System.ComponentModel;
using System.Xml.Serialization;
using JetBrains.Annotations;

namespace LORRIRIA.Interfaces
{
  /// <summary>Settings and state of one broker account. Saved with XmlSerializer, so AccountInfo is left out.</summary>
  public class AccountParams : INotifyPropertyChanged
  {
    public string AccountID { get; set; }

    /// <summary>Gets or sets the live figures of the account, set once it is connected.</summary>
    [XmlIgnore]
    public IAccountInfo AccountInfo { get; set; }

    /// <summary>Gets or sets the starting balance of a demo account.</summary>
    public double Balance { get; set; }

    public string BrokerName { get; set; }

    public string ConfigFilePath { get; set; }

    public string Host { get; set; }

    public bool IsActive { get; set; }

    public bool IsConnected { get; set; }

    public bool IsDefault { get; set; }

    public bool IsDemo { get; set; }

    public bool IsManually { get; set; }

    public string Name { get; set; }

    public string Password { get; set; }

    public int Port { get; set; }

    public string ServerName { get; set; }

    public bool UseCurrentAPIImplementation { get; set; }

    public string User { get; set; }

    public string UserName { get; set; }

    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged(string propertyName)
    {
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
  }
}
