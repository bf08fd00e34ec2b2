using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using LORRIRIA.Chart.CustomMenu.ViewModels;
using LORRIRIA.MVVM;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// XML-serializable toolbar layout, kept so older saved layouts can still be loaded.
    /// </summary>
    [Serializable]
    [Obsolete]
    public class ToolBarTrayState
    {
        /// <summary>
        /// Current verion of assembly
        /// </summary>
        [XmlElement(typeof(XmlVersion))]
        public Version Version { get; set; }

        /// <summary>
        /// Initialised in the constructor, so a freshly created state holds an empty list rather
        /// than null.
        /// </summary>
        public List<ToolBarStateItem> StateItems { get; set; }

        /// <summary>
        /// A parameterless constructor is required by XmlSerializer.
        /// </summary>
        public ToolBarTrayState()
        {
            StateItems = new List<ToolBarStateItem>();
            // Default version given to a state created directly or during deserialization; a
            // Version element in the XML replaces it.
            Version = new Version(1, 0, 0, 30);
        }

        /// <summary>
        /// Create instance of <see cref="ToolBarTrayState"/> class 
        /// vith current version of assembly
        /// </summary>
        /// <returns></returns>
        public static ToolBarTrayState CreateCurrentVersionState()
        {
            // Stamps the running assembly's version instead of the constructor default, so saved
            // layouts record the build that wrote them.
            return new ToolBarTrayState()
            {
                Version = Assembly.GetExecutingAssembly().GetName().Version
            };
        }

        /// <summary>
        /// The chart view's side of the toolbar layout, which the toolbar's view model asks for:
        /// save answers the current state of the trays' groups (tray, place and wrapping), load
        /// wraps or unwraps each group a state names as it was saved. Groups stay in the places
        /// the profile's tree gives them, as the profile editor may have moved them since.
        /// </summary>
        public static void AttachView(ViewCommand save, ViewCommand load, IDictionary<string, IList<GroupViewModel>> trays)
        {
            save.Call += (sender, e) =>
            {
                var state = CreateCurrentVersionState();
                state.StateItems.AddRange(trays.SelectMany(tray => tray.Value.Select((group, index) => new ToolBarStateItem
                    { Id = group.Id.ToString(), ToolBarTrayName = tray.Key, BandIndex = index, IsWrapped = group.IsWrapped })));
                e.Param = state;
            };
            load.Call += (sender, e) =>
            {
                var groups = trays.Values.SelectMany(tray => tray).ToList();
                foreach (var item in ((ToolBarTrayState)e.Param).StateItems)
                {
                    var group = groups.FirstOrDefault(g => g.Id.ToString() == item.Id);
                    if (group != null)
                        group.IsWrapped = item.IsWrapped;
                }
            };
        }
    }

    [Serializable]
    [Obsolete]
    public class ToolBarStateItem
    {
        /// <summary>
        /// Identifies the toolbar this entry restores.
        /// </summary>
        public string Id { get; set; }

        public string ToolBarTrayName { get; set; }
        /// <summary>
        /// Band and BandIndex give the toolbar's row in the tray and its position within that row.
        /// </summary>
        public int Band { get; set; }
        public int BandIndex { get; set; }
        public double Width { get; set; }
        public bool IsWrapped { get; set; }
    }
}
