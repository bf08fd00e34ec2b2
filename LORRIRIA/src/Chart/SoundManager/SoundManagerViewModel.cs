namespace LORRIRIA.Chart.SoundManager
{
  using System;
  using System.Collections.ObjectModel;
  using System.ComponentModel;
  using System.Linq;
  using System.Windows;
  using System.Windows.Input;
  using LORRIRIA.MVVM;

  /// <summary>
  /// Every property reads and writes straight through to _soundManager, so edits change that
  /// SoundSet instance at once, not only when GetSoundManager is called.
  /// </summary>
  internal class SoundManagerViewModel : INotifyPropertyChanged
  {
    #region Fields

    private ObservableCollection<string> _soundSource;

    /// <summary>
    /// The _selected sound.
    /// </summary>
    private string _selectedSound;

    /// <summary>
    /// The _volume level.
    /// </summary>
    private double _volumeLevel;

    /// <summary>
    /// The _times to repeat.
    /// </summary>
    private int _timesToRepeat;

    private SoundSet _soundManager;

    #endregion

    #region Ctor

    /// <summary>
    /// Initializes a new instance of the <see cref="SoundManagerViewModel"/> class. 
    /// </summary>
    /// <param name="soundManager">The sound manager.</param>
    public SoundManagerViewModel(SoundSet soundManager = null)
    {
      // Only a passed-in set is checked for existing sounds. The one from SoundSet.GetDefault() is
      // used as it comes.
      if (soundManager != null)
      {
        soundManager.CheckSoundsExisting();
      }

      _soundManager = soundManager ?? SoundSet.GetDefault();

      SoundSource = _soundManager.SoundSource;
      SelectedSound = _soundManager.SelectedSound;
      VolumeLevel = _soundManager.VolumeLevel;
      TimesToRepeat = _soundManager.TimesToRepeat;

      AddSoundCommand = new DelegateCommand(AddSoundExecute);
      RemoveSoundCommand = new DelegateCommand(RemoveSoundExecute, RemoveSoundCanExecute);
      PlaySoundCommand = new DelegateCommand(PlaySoundExecute, PlaySoundCanExecute);
    }
    #endregion

    #region Impl

    /// <summary>
    /// Returns the same SoundSet instance this view model has been editing.
    /// </summary>
    public SoundSet GetSoundManager()
    {
      _soundManager.SoundSource = SoundSource;
      _soundManager.SelectedSound = SelectedSound;
      _soundManager.VolumeLevel = VolumeLevel;
      _soundManager.TimesToRepeat = TimesToRepeat;

      return _soundManager;
    }

    #endregion

    #region Public Properties

    public ObservableCollection<string> SoundSource
    {
      get
      {
        return _soundManager.SoundSource;
      }

      set
      {
        // ObservableCollection does not override Equals, so this is a reference check. Assigning
        // the same collection raises nothing, even if its contents changed.
        if (Equals(value, _soundManager.SoundSource))
        {
          return;
        }

        _soundManager.SoundSource = value;
        this.RaisePropertyChanged("SoundSource");
      }
    }

    /// <summary>
    /// Gets or sets the selected sound.
    /// </summary>
    public string SelectedSound
    {
      get
      {
        return _soundManager.SelectedSound;
      }

      set
      {
        if (value == _soundManager.SelectedSound)
        {
          return;
        }

        _soundManager.SelectedSound = value;
        this.RaisePropertyChanged("SelectedSound");
      }
    }

    /// <summary>
    /// Gets or sets the volume level.
    /// </summary>
    public double VolumeLevel
    {
      get
      {
        return _soundManager.VolumeLevel;
      }

      set
      {
        // Exact comparison: any change in the value, however small, is stored and raised.
        if (value == _soundManager.VolumeLevel)
        {
          return;
        }

        _soundManager.VolumeLevel = value; 
        this.RaisePropertyChanged("VolumeLevel");
      }
    }

    /// <summary>
    /// Gets or sets the times to repeat.
    /// </summary>
    public int TimesToRepeat
    {
      get
      {
        return _soundManager.TimesToRepeat;
      }
      
      set
      {
        if (value == _soundManager.TimesToRepeat)
        {
          return;
        }

        _soundManager.TimesToRepeat = value; 
        this.RaisePropertyChanged("TimesToRepeat");
      }
    }

    /// <summary>
    /// The add sound command.
    /// </summary>
    private ICommand _addSoundCommand;

    /// <summary>
    /// Gets or sets the add sound command.
    /// </summary>
    public ICommand AddSoundCommand
    {
      get
      {
        return _addSoundCommand;
      }

      set
      {
        if (object.Equals(value, _addSoundCommand))
        {
          return;
        }

        _addSoundCommand = value;
        this.RaisePropertyChanged("AddSoundCommand");
      }
    }

    /// <summary>
    /// The remove sound command.
    /// </summary>
    private ICommand _removeSoundCommand;

    /// <summary>
    /// Gets or sets the remove sound command.
    /// </summary>
    public ICommand RemoveSoundCommand
    {
      get
      {
        return _removeSoundCommand;
      }

      set
      {
        if (object.Equals(value, _removeSoundCommand))
        {
          return;
        }

        _removeSoundCommand = value;
        this.RaisePropertyChanged("RemoveSoundCommand");
      }
    }

    /// <summary>
    /// The play sound command.
    /// </summary>
    private ICommand _playSoundCommand;

    /// <summary>
    /// Gets or sets the play sound command.
    /// </summary>
    public ICommand PlaySoundCommand
    {
      get
      {
        return _playSoundCommand;
      }
      set
      {
        if (Equals(_playSoundCommand, value))
        {
          return;
        }

        _playSoundCommand = value;
        this.RaisePropertyChanged("PlaySoundCommand");
      }
    }

    #endregion 

    #region Private Methods

    /// <summary>
    /// The add sound execute.
    /// </summary>
    /// <param name="o">
    /// The o.
    /// </param>
    private void AddSoundExecute(object o)
    {
      // Lets the user pick a single .mp3 or .wav file.
      System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
      dlg.Multiselect = false;
      dlg.Filter = "Audio files|*.mp3;*.wav";

      if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        // Only a file confirmed with OK is passed on. Cancelling the dialog changes nothing.
        this.processResult(_soundManager.TryAddSound(dlg.FileName));
      }
    }

    /// <summary>
    /// The remove sound execute.
    /// </summary>
    /// <param name="o">
    /// The o.
    /// </param>
    private void RemoveSoundExecute(object o)
    {
      // RemoveSoundCanExecute keeps this from running through the command with a null or empty
      // selection.
      this.processResult(_soundManager.TryRemoveSound(this.SelectedSound));
    }

    /// <summary>
    /// The play sound can execute.
    /// </summary>
    /// <param name="o">
    /// The o.
    /// </param>
    /// <returns>
    /// The System.Boolean.
    /// </returns>
    private bool PlaySoundCanExecute(object o)
    {
      // Play and Remove share one rule: each is enabled only while a non-empty sound is selected.
      return !String.IsNullOrEmpty(this.SelectedSound);
    }

    /// <summary>
    /// The play sound execute.
    /// </summary>
    /// <param name="o">
    /// The o.
    /// </param>
    private void PlaySoundExecute(object o)
    {
      _soundManager.PlaySound();
    }

    /// <summary>
    /// The remove sound can execute.
    /// </summary>
    /// <param name="o">
    /// The o.
    /// </param>
    /// <returns>
    /// The System.Boolean.
    /// </returns>
    private bool RemoveSoundCanExecute(object o)
    {
      return !String.IsNullOrEmpty(this.SelectedSound);
    }

    /// <summary>
    /// Handles Remove / Add processing result
    /// </summary>
    /// <param name="result"></param>
    private void processResult(string result)
    {
      // A non-empty result is a message for the user. The list and selection are left as they are.
      // A null or empty result counts as success.
      if (!string.IsNullOrEmpty(result))
      {
        MessageBox.Show(result, "Information", MessageBoxButton.OK, MessageBoxImage.Information);
        return;
      }

      // If TryAddSound or TryRemoveSound changed the collection in place, this is a no-op. Only a
      // replaced collection raises SoundSource.
      SoundSource = _soundManager.SoundSource;
      // After success, the last entry becomes selected. On an empty list the previous selection is
      // kept, even if that sound was just removed.
      SelectedSound = SoundSource.LastOrDefault() ?? SelectedSound;
    }
    #endregion

    #region NotifyPropertyChange Members

    /// <summary>
    /// The on notify property change.
    /// </summary>
    /// <param name="propertyName">
    /// The property name.
    /// </param>
    private void RaisePropertyChanged(string propertyName)
    {
      if (this.PropertyChanged != null)
      {
        this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    /// <summary>
    /// The property changed.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    #endregion
  }
}
