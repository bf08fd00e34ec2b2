/*
 * Holds one extra e-mail address and its verified flag; setting Verified to a new value raises
 * PropertyChanged, while changes to Email raise nothing.
 */
using System.ComponentModel;

namespace LORRIRIA.Interfaces
{
  /// <summary>An additional e-mail address of the user.</summary>
  public class UserAdditionalEmail : INotifyPropertyChanged
  {
    private bool _verified;

    public string Email { get; set; }

    public bool Verified
    {
      get { return _verified; }
      set
      {
        if (value == _verified)
          return;
        _verified = value;
        OnPropertyChanged("Verified");
      }
    }

    /// <summary>Occurs when a property value changes.</summary>
    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
      // Reads the event once, so the null check and the call see the same handler list.
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
