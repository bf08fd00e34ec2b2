/*
 * Holds general application options, keyboard shortcuts, recent images and drawing styles, stored
 * in GeneralSettings.set. A separate app-template layout is stored in AppTemplate.apt, in the same
 * folder. LoadSettings reads each file on its own, and if a file cannot be read it falls back to a
 * default save item or template instead of failing. SaveSettings copies the current values into a
 * GeneralSettingsSaveItem and writes it, then writes a clone of the template.
 * GeneralSettingsSaveItem, ShortCut and DrawingStyleSaveItem are the serialized shapes, and their
 * constructors set the defaults used when a load fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using LORRIRIA.AppTemplate;
using LORRIRIA.Interfaces;
using NLog;

namespace LORRIRIA.SettingsManagers
{
	public class GeneralSettings : ISettingsManager
	{
		private const string ScannerFileName = "GeneralSettings.set";

		private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

		private readonly string _settingsFullFileName;
		private readonly string _appTemplateSettingsPath;

		public int DefaultBacktestBarsAmount { get; set; }

		public double DefaultBacktestBalance { get; set; }

		public double DefaultBacktestSlippage { get; set; }

		public int WspCount { get; set; }

		public bool UseSecureSLTP { get; set; }

		public NewChartOpenedTab DefaultNewChartLastOpenedTab { get; set; }

		public bool ShowAccountInformationBar { get; set; }

		public bool OrdersInfoIsWrapped { get; set; }

		public List<ShortCut> ShortCuts { get; private set; }

		public List<string> LastUsedImgs { get; private set; }

		public List<DrawingStyleSaveItem> DrawingStyle { get; private set; }

		public AppTemplateResoreSettings AppTemplateSettings { get; set; }

		/// <summary>
		/// Types the XML serializer must know for the general settings file.
		/// </summary>
		private readonly Type[] _knownTypes = new[] { typeof(GeneralSettingsSaveItem), typeof(ShortCut), typeof(UserActions), typeof(ShortCutModifiers), typeof(Key), typeof(DrawingStyleSaveItem), typeof(Color) };
		/// <summary>
		/// Types for the app-template file. The general file is read with the union of this list
		/// and _knownTypes, but written with _knownTypes alone.
		/// </summary>
		private readonly Type[] _knownAppTemplateAndSaveStateTypes = 
			new[] {
						typeof(List<string>), typeof(AppTemplateResoreSettings), typeof(PlaceHolder), 
						typeof(List<PlaceHolder>), typeof(System.Collections.ObjectModel.ObservableCollection<PlaceHolderItem>),
						typeof(PlaceHolderItem), typeof(EWindowType), typeof(ElementSaveItem)
				};

		/// <summary>
		/// These values apply until LoadSettings runs. The folder is only combined with the two
		/// file names here.
		/// </summary>
		public GeneralSettings(string settings)
		{
			_appTemplateSettingsPath = Path.Combine(settings, "AppTemplate.apt");
			_settingsFullFileName = Path.Combine(settings, ScannerFileName);

			DefaultBacktestBarsAmount = 1000;
			DefaultBacktestBalance = 50000;
			DefaultBacktestSlippage = 3.5;
			WspCount = 4;
			DefaultNewChartLastOpenedTab = NewChartOpenedTab.Forex;
			ShowAccountInformationBar = true;

			OrdersInfoIsWrapped = true;

			ShortCuts = new List<ShortCut>();
			LastUsedImgs = new List<string>();
			DrawingStyle = new List<DrawingStyleSaveItem>();

			AppTemplateSettings = new AppTemplateResoreSettings();
		}

		#region ISettingsManager Members

		public void LoadSettings()
		{
			GeneralSettingsSaveItem mSettings;
			try
			{
				// Any exception while reading, or a result that is not a GeneralSettingsSaveItem,
				// is replaced by a fresh save item, so every option takes that item's constructor
				// defaults.
				mSettings =
					Core.XmlDeserialize(typeof(GeneralSettingsSaveItem), _settingsFullFileName,
															_knownTypes.Union(_knownAppTemplateAndSaveStateTypes).ToArray())
						as GeneralSettingsSaveItem;
			}
			catch (Exception ex)
			{
				Logger.ErrorException(null, ex);
				mSettings = new GeneralSettingsSaveItem();
			}

			if (mSettings == null)
				mSettings = new GeneralSettingsSaveItem();

			// The save item's constructor does not set ShowAccountInformationBar or UseSecureSLTP,
			// so after a failed read both become false. The constructor above starts
			// ShowAccountInformationBar as true.
			DefaultBacktestBarsAmount = mSettings.DefaultBacktestBarsAmount;
			DefaultBacktestBalance = mSettings.DefaultBacktestBalance;
			DefaultBacktestSlippage = mSettings.DefaultBacktestSlippage;
			WspCount = mSettings.WspCount;
			DefaultNewChartLastOpenedTab = mSettings.DefaultNewChartLastOpenedTab;
			ShowAccountInformationBar = mSettings.ShowAccountInformationBar;

			OrdersInfoIsWrapped = mSettings.OrdersInfoIsWrapped;
			UseSecureSLTP = mSettings.UseSecureSLTP;

			// ToList gives the manager its own lists, so later edits here do not touch the
			// deserialized item.
			ShortCuts = mSettings.ShortCuts.ToList();
			LastUsedImgs = mSettings.LastUsedImgs.ToList();
			DrawingStyle = mSettings.DrawingStyle.ToList();

			// The template file is read on its own, and a failure here does not undo the general
			// settings already applied above.
			AppTemplateResoreSettings settings;
			try
			{
				settings =
					Core.XmlDeserialize(typeof(AppTemplateResoreSettings), _appTemplateSettingsPath,
															_knownAppTemplateAndSaveStateTypes) as AppTemplateResoreSettings;
			}
			catch (Exception ex)
			{
				Logger.ErrorException(null, ex);
				settings = new AppTemplateResoreSettings();
			}

			if (settings == null)
				settings = new AppTemplateResoreSettings();

			AppTemplateSettings = settings;
		}

		public void SaveSettings()
		{
			// Lists are copied so the saved item does not share list objects with the live
			// settings.
			var currSettings = new GeneralSettingsSaveItem
			{
				DefaultBacktestBarsAmount = DefaultBacktestBarsAmount,
				DefaultBacktestBalance = DefaultBacktestBalance,
				DefaultBacktestSlippage = DefaultBacktestSlippage,
				WspCount = WspCount,
				DefaultNewChartLastOpenedTab = DefaultNewChartLastOpenedTab,
				ShowAccountInformationBar = ShowAccountInformationBar,
				OrdersInfoIsWrapped = OrdersInfoIsWrapped,
				UseSecureSLTP = UseSecureSLTP,
				ShortCuts = ShortCuts.ToList(),
				LastUsedImgs = LastUsedImgs.ToList(),
				DrawingStyle = DrawingStyle.ToList()
			};

			// Each file has its own try block, so if writing the general file fails, the error is
			// logged and the template is still written.
			try
			{
				Core.XmlSerialize(typeof(GeneralSettingsSaveItem), _settingsFullFileName, currSettings, _knownTypes);
			}
			catch (Exception ex)
			{
				Logger.ErrorException(null, ex);
			}

			try
			{
				// Serializes a clone of the template rather than the live object.
				var settings = AppTemplateSettings.Clone();
				Core.XmlSerialize(typeof(AppTemplateResoreSettings), _appTemplateSettingsPath, settings, _knownAppTemplateAndSaveStateTypes);
			}
			catch (Exception ex)
			{
				Logger.ErrorException(null, ex);
			}
		}

		#endregion
	}

	#region GeneralSettingsSaveItem

	/// <summary>
	/// Serialized form of GeneralSettings. The manager copies every field of it both ways;
	/// AppTemplateSettings is not among them and lives in its own file.
	/// </summary>
	[Serializable]
	public class GeneralSettingsSaveItem
	{
		public int DefaultBacktestBarsAmount { get; set; }

		public double DefaultBacktestBalance { get; set; }

		public double DefaultBacktestSlippage { get; set; }

		public int WspCount { get; set; }

		public bool UseSecureSLTP { get; set; }

		public bool OrdersInfoIsWrapped { get; set; }

		public List<ShortCut> ShortCuts { get; set; }

		public List<string> LastUsedImgs { get; set; }

		public NewChartOpenedTab DefaultNewChartLastOpenedTab { get; set; }

		public bool ShowAccountInformationBar { get; set; }

		public List<DrawingStyleSaveItem> DrawingStyle { get; set; }

		public GeneralSettingsSaveItem()
		{
			DefaultBacktestBarsAmount = 1000;
			DefaultBacktestBalance = 50000;
			DefaultBacktestSlippage = 3.5;
			WspCount = 4;
			DefaultNewChartLastOpenedTab = NewChartOpenedTab.Forex;

			OrdersInfoIsWrapped = true;

			ShortCuts = new List<ShortCut>();
			LastUsedImgs = new List<string>();
			DrawingStyle = new List<DrawingStyleSaveItem>();
		}
	}

	#endregion

	#region ShortCut

	/// <summary>
	/// A shortcut defaults to no modifier, no key and disabled.
	/// </summary>
	[Serializable]
	public class ShortCut
	{
		public UserActions Action { get; set; }

		public ShortCutModifiers Mod { get; set; }

		public Key Key { get; set; }

		public bool IsEnabled { get; set; }
		public ShortCut()
		{
			Mod = ShortCutModifiers.None;
			Key = Key.None;
		}
	}

	#endregion

	#region DrawingStyleSaveItem

	/// <summary>
	/// Defaults: ObjectType -1, line pattern 1, thickness 1, black and an empty name.
	/// </summary>
	[Serializable]
	public class DrawingStyleSaveItem
	{
		public int ObjectType { get; set; }

		public int LinePattern { get; set; }

		public int Thickness { get; set; }

		public Color Color { get; set; }

		public string Name { get; set; }

		public DrawingStyleSaveItem()
		{
			ObjectType = -1;
			Thickness = 1;
			LinePattern = 1;
			Color = Colors.Black;
			Name = String.Empty;
		}
	}

	#endregion
}
