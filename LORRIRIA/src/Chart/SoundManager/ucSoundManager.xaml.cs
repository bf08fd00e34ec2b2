namespace LORRIRIA.Chart.SoundManager
{
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for ucSoundManager.xaml
  /// </summary>
  public partial class ucSoundManager : UserControl
  {
    #region Ctor

    /// <summary>
    /// Initializes a new instance of the <see cref="ucSoundManager"/> class.
    /// </summary>
    public ucSoundManager()
    {
      InitializeComponent();
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// The sound setting property.
    /// </summary>
    public static readonly DependencyProperty SoundSettingProperty = DependencyProperty.Register("SoundSetting", typeof(SoundSet), typeof(ucSoundManager), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnSoundSettingsChanged));

    /// <summary>
    /// Gets or sets SoundSetting.
    /// </summary>
    public SoundSet SoundSetting
    {
      get
      {
        return (SoundSet)GetValue(SoundSettingProperty);
      }

      set
      {
        // A new value runs OnSoundSettingsChanged, which gives RootGrid a fresh SoundManagerViewModel
        // that edits that SoundSet directly. Setting the same instance again does not rebuild it.
        // A null value makes the view model fall back to SoundSet.GetDefault().
        SetValue(SoundSettingProperty, value);
      }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// The on sound settings changed.
    /// </summary>
    /// <param name="d">
    /// The d.
    /// </param>
    /// <param name="e">
    /// The e.
    /// </param>
    private static void OnSoundSettingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((ucSoundManager)d).RootGrid.DataContext = new SoundManagerViewModel((SoundSet)e.NewValue);
    }

    #endregion
  }
}
