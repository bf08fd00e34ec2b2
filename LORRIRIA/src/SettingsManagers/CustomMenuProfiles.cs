/*
 * Serializable container pairing a list of command profiles with a default view state.
 */
using System.Collections.Generic;
using LORRIRIA.Chart.CustomMenu;
using LORRIRIA.Chart.CustomMenu.ViewModels;

namespace LORRIRIA.SettingsManagers
{
	[System.Serializable]
	public class CustomMenuProfiles
	{
		public List<CommandProfile> Profiles { get; set; }
		public ProfileViewState DefaultState { get; set; }
	}
}
