using System;
using LORRIRIA.Helpers;

namespace LORRIRIA.Chart.CustomMenu.ViewModels
{
    /// <summary>
    /// Saved layout of a profile: the state of each group by group Id and the tray arrangement.
    /// </summary>
    [Serializable]
    public class ProfileViewState
    {
        /// <summary>
        /// Version of this format. A state read from a file without it has 0, which
        /// ChartSettingsManager ignores.
        /// </summary>
        public const int CurrentVersion = 1;

        public ProfileViewState()
        {
            GroupViewsState = new SerializableDictionary<Id, GroupViewState>();
            Version = CurrentVersion;
        }

        public SerializableDictionary<Id, GroupViewState> GroupViewsState { get; set; }

#pragma warning disable 612, 618
        public ToolBarTrayState TraysState { get; set; }
#pragma warning restore 612, 618

        public int Version { get; set; }
    }
}
