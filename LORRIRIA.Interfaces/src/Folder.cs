using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
// ReSharper disable ExplicitCallerInfoArgument

namespace LORRIRIA.Interfaces
{
  /// <summary>Creates the Foldier object and implements INotifyProperty interface.</summary>
  public class Folder : INotifyPropertyChanged
  {
    /// <summary>Creates the Folder instance.</summary>
    public Folder()
    {
    }

    #region private variables

    private string _strName;
    /// <summary>
    /// Items starts null and its setter raises no PropertyChanged, so views bound to Items do not
    /// see a replaced collection.
    /// </summary>
    private ObservableCollection<DownloadItem> _itemsObservableCollection;

    #endregion

    /// <summary> Gets or sets the Folder name.</summary>
    public string Name
    {
      get { return _strName; }
      set
      {
        if (value == _strName)
          return;
        _strName = value;
        OnPropertyChanged("Name");
      }
    }

    /// <summary> Gets or sets the Folder items collection.</summary>
    public ObservableCollection<DownloadItem> Items
    {
      get { return _itemsObservableCollection; }
      set { _itemsObservableCollection = value; }
    }

    #region INotifyPropertyChanged

    /// <summary>Occurs when a property value changes.</summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>Event raiser of PropertyChanged event</summary>
    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged(string propertyName)
    {
      // The handler is copied to a local before the null test so it cannot go null between the
      // check and the call.
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
  }
}
