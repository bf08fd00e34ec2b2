using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
// ReSharper disable ExplicitCallerInfoArgument

namespace LORRIRIA.Interfaces
{
  /// <summary> Used to create ExpertWorkspace object. </summary>
  public class ExpertWorkspace : INotifyPropertyChanged
  {
    #region private variables

    private string _strName;
    private string _strUser;
    private DateTime _dateUploadDate;
    private string _strDescription;
    private string _strUserLogin;
    private string _strID;

    #endregion

    /// <summary>Initializes a new instance of the ExpertWorkspace class. </summary>
    public ExpertWorkspace()
    {
      // Every string starts empty, not null, and the setters raise PropertyChanged during
      // construction with no subscribers yet.
      ID = string.Empty;
      Name = string.Empty;
      User = string.Empty;
      UserLogin = string.Empty;
      Description = string.Empty;
    }

    /// <summary> Gets or sets the ExpertWorkspace name. </summary> 
    public string Name
    {
      get { return _strName; }
      set
      {
        // Setting the same value raises no event, which keeps bound views from refreshing for
        // nothing.
        if (value == _strName)
          return;
        _strName = value;
        OnPropertyChanged("Name");
      }
    }

    /// <summary> Gets or sets the ExpertWorkspace owner. </summary>
    public string User
    {
      get { return _strUser; }
      set
      {
        if (value == _strUser)
          return;
        _strUser = value;
        OnPropertyChanged("User");
      }
    }

    /// <summary> Gets or sets the user login, used to create User property. </summary> 
    public string UserLogin
    {
      get { return _strUserLogin; }
      set
      {
        if (value == _strUserLogin)
          return;
        _strUserLogin = value;
        OnPropertyChanged("UserLogin");
      }
    }

    /// <summary> Gets or sets the ExpertWorkspace upload date. </summary>
    public DateTime UploadDate
    {
      get { return _dateUploadDate; }
      set
      {
        // Equals on DateTime compares ticks only, so the same moment with a different Kind counts
        // as unchanged.
        if (value.Equals(_dateUploadDate))
          return;
        _dateUploadDate = value;
        OnPropertyChanged("UploadDate");
      }
    }

    /// <summary> Gets or sets the ExpertWorkspace description. </summary>
    public string Description
    {
      get { return _strDescription; }
      set
      {
        if (value == _strDescription)
          return;
        _strDescription = value;
        OnPropertyChanged("Description");
      }
    }

    /// <summary> Gets or sets the ExpertWorkspace ID. </summary>
    public string ID
    {
      get { return _strID; }
      set
      {
        if (value == _strID)
          return;
        _strID = value;
        OnPropertyChanged("ID");
      }
    }

    /// <summary>Occurs when a property value changes.</summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary> Raises the ExpertWorkspace PropertyChanged event.</summary>
    /// <param name="propertyName">name of the property which changed.</param>
    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged(string propertyName)
    {
      // The handler is copied first so a subscriber removed on another thread between the check
      // and the call does not cause a null call.
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary> Creates a new Expert Workspace object that is a copy of the current instance. </summary>
    /// <returns> A new ExpertWorkspace that is a copy of this instance. </returns>
    public ExpertWorkspace Clone()
    {
      // A shallow copy shares the PropertyChanged subscribers with the original, so handlers
      // attached before cloning also hear the copy.
      return (ExpertWorkspace)MemberwiseClone();
    }
  }
}
