using System;
using System.IO;
using ModulusFE;
using System.Windows.Media;
using LORRIRIA.Helper;
using NDepend.Path;
using NLog;

namespace LORRIRIA.SettingsManagers
{
  /// <summary>
  /// Keeps back-test marker styles and colours in one XML file in the settings folder; Settings is
  /// null until LoadSettings or Reset runs.
  /// </summary>
  public class BackTestSettingsManager : ISettingsManager
  {
    #region -- private current --
		/// <summary>
		/// File name
		/// </summary>
		private const String SettingsFileName = @"BacktestSettings.stt";

		/// <summary>
		/// Path to file in Local AppData dir 
		/// </summary>
    private readonly IAbsoluteFilePath _settingsFile;
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    #endregion

		#region -- public current --
		/// <summary>
		/// Current
		/// </summary>
    public BackTestSettings Settings { get; set; }
		#endregion

		#region -- ctor --
		/// <summary>
		/// Base ctor
		/// </summary>
    /// <param name="settingsDirectory">Path to local dir with settings</param>
		public BackTestSettingsManager(IAbsoluteDirectoryPath settingsDirectory)
    {   
      // Only the path is resolved here; the file is not touched until load, save or reset.
      _settingsFile = settingsDirectory.GetChildFileWithName(SettingsFileName);
    }
		#endregion

		#region -- public --
		/// <summary>
		/// Loading settings
		/// </summary>
    void ISettingsManager.LoadSettings()
    {
      // A missing file is the normal first-run case and yields the defaults without logging.
      if (_settingsFile.Exists)
      {
        try
        {
          var text = File.ReadAllText(_settingsFile.ToString());
          Settings = SerializerHelper.XmlDeserialize<BackTestSettings>(text);
        }
        catch (Exception e)
        {
          // An unreadable or malformed file is logged and replaced by defaults, so loading never
          // throws and Settings is never left null.
          Logger.ErrorException("", e);
          Settings = new BackTestSettings();
        }
      }
      else
      {
        Settings = new BackTestSettings();
      }
    }

		/// <summary>
		/// Save current
		/// </summary>
    void ISettingsManager.SaveSettings()
    {
      try
      {
        var text = SerializerHelper.XmlSerialize(Settings);
		    // Overwrites the whole file; any failure is only logged, so callers cannot tell a save
		    // did not happen.
		    File.WriteAllText(_settingsFile.ToString(), text);
      }
      catch (Exception e)
      {
        Logger.ErrorException("", e);
      }
    }

		/// <summary>
		/// Удаляем настройки
		/// </summary>
		public void Reset()
    {
      // Defaults are set before deleting, so Settings stays usable even if the delete throws.
      Settings = new BackTestSettings();
      if (_settingsFile.Exists)
      {
        _settingsFile.FileInfo.Delete();
      }
    }
		#endregion
  }

	/// <summary>
	/// Класс настроек
	/// </summary>
    [Serializable]
	public class BackTestSettings
	{
		/// <summary>
		/// Стрелка покупки
		/// </summary>
		public ArtToolColorType BuyArrow { get; set; }
		/// <summary>
		/// Стрелка продажи
		/// </summary>
		public ArtToolColorType SellArrow { get; set; }
		/// <summary>
		/// СТрелка закрытия позиции
		/// </summary>
		public ArtToolColorType CloseArrow { get; set; }

		/// <summary>
		/// цвет покупки
		/// </summary>
		public System.Windows.Media.Color Buy { get; set; }
		/// <summary>
		/// цвет продажи
		/// </summary>
		public System.Windows.Media.Color Sell { get; set; }
		/// <summary>
		/// Цвет закрытие
		/// </summary>
		public System.Windows.Media.Color Close { get; set; }

		/// <summary>
		/// Базовый конструктор
		/// </summary>
		public BackTestSettings()
		{
			// These defaults also fill any field missing from an older file, because the XML
			// deserializer constructs the object first.
			this.BuyArrow = ArtToolColorType.GreenArrow;
			this.SellArrow = ArtToolColorType.RedArrow;
			this.CloseArrow = ArtToolColorType.RedDot;
			this.Buy = Colors.LimeGreen;
			this.Sell = Colors.Red;
			this.Close = Colors.DodgerBlue;
		}
	}
}
