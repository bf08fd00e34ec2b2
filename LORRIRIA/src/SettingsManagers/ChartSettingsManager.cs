/*
 * Keeps chart custom-menu settings in two parts. A static registry of item descriptors and area
 * position names is shared by every instance. Each instance also holds command profiles and a
 * default view state, which it reads from and writes to ChartSettingsV2.xml in the folder given to
 * the constructor. LoadSettings fills Profiles, and it sets DefaultProfileState only when the
 * stored state has a positive Version. Save and Reset write both back through the ISettingsManager
 * implementation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LORRIRIA.Chart.CustomMenu;
using LORRIRIA.Chart.CustomMenu.ViewModels;
using LORRIRIA.Helper;

using NLog;

namespace LORRIRIA.SettingsManagers
{
	public class ChartSettingsManager : ISettingsManager
	{
		private const string ChartSettingsFileName = "ChartSettingsV2.xml";
		private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();
		private readonly string _chartSettingsFullFileName;

		/// <summary>
		/// Backing list for Items. AddItem is its only writer here, and the read-only wrapper shows
		/// each addition.
		/// </summary>
		private static readonly List<ItemDescriptor> _items;
		/// <summary>
		/// Extra types given to the XML serializer on both load and save.
		/// </summary>
		private static readonly Type[] ExtraTypes = { typeof(ItemDescriptor), typeof(GroupDescriptor) };

		public static ReadOnlyCollection<ItemDescriptor> Items { get; private set; }
		public static List<String> Positions { get; set; }
		public List<CommandProfile> Profiles { get; set; }
		public ProfileViewState DefaultProfileState { get; set; }

		static ChartSettingsManager()
		{
			_items = new List<ItemDescriptor>();
			Items = new ReadOnlyCollection<ItemDescriptor>(_items);
			Positions = new List<String>();
		}

		/// <summary>
		/// Replaces the profile's whole tree with one AreaDescriptor per entry in Positions, in
		/// list order. An empty Positions leaves the tree empty.
		/// </summary>
		public static void InitializeProfileWithDefaultAreas(CommandProfile profile)
		{
			profile.Tree.Clear();

			foreach (var pos in Positions)
			{
				profile.Tree.Add(new AreaDescriptor { Name = pos });
			}
		}

		public ChartSettingsManager(string chartSettingsFolder)
		{
			_chartSettingsFullFileName = Path.Combine(chartSettingsFolder, ChartSettingsFileName);
			Profiles = new List<CommandProfile>();
		}

		#region ISettingsManager Members

		/// <summary>
		/// A missing file or a deserialization error gives an empty profile list, and
		/// DefaultProfileState then keeps whatever it held before.
		/// </summary>
		public void LoadSettings()
		{
			if (!File.Exists(_chartSettingsFullFileName))
			{
				Profiles = new List<CommandProfile>();
				return;
			}

			CustomMenuProfiles settings;
			try
			{
				settings = SerializerHelper.XmlDeserialize<CustomMenuProfiles>(File.ReadAllText(_chartSettingsFullFileName), ExtraTypes);
			}
			catch (Exception ex)
			{
				Logger.ErrorException(null, ex);
				Profiles = new List<CommandProfile>();
				return;
			}

			Profiles = settings.Profiles;

			if (settings.DefaultState != null && settings.DefaultState.Version > 0)
			{
				DefaultProfileState = settings.DefaultState;
			}
		}

		/// <summary>
		/// If serialization throws, nothing is written, so the existing file stays as it was. Write
		/// errors are only logged.
		/// </summary>
		void ISettingsManager.SaveSettings()
		{
			var settings = new CustomMenuProfiles()
										{
											Profiles = Profiles,
											DefaultState = DefaultProfileState
										};

			String text;
			try
			{
				text = SerializerHelper.XmlSerialize(settings, ExtraTypes);
			}
			catch (Exception ex)
			{
				Logger.ErrorException(null, ex);
				return;
			}

			try
			{
				File.WriteAllText(_chartSettingsFullFileName, text);
			}
			catch (Exception ex)
			{
				Logger.ErrorException(null, ex);
			}
		}

		#endregion

		public void Save()
		{
			((ISettingsManager)this).SaveSettings();
		}

		/// <summary>
		/// Ids must be unique: a descriptor whose Id is already present throws ArgumentException
		/// and is not added.
		/// </summary>
		public static void AddItem(ItemDescriptor descriptor)
		{
			if (Items.Any(d => d.Id == descriptor.Id))
				throw new ArgumentException("Already added");
			_items.Add(descriptor);
		}

		/// <summary>
		/// Restores the default view state, clears IsDefault on every profile and writes the result
		/// to disk at once.
		/// </summary>
		public void Reset()
		{
			DefaultProfileState = ChartCustomMenuVM.DefaultProfileViewState;
			Profiles.ForEach(p => p.IsDefault = false);
			Save();
		}
	}
}
