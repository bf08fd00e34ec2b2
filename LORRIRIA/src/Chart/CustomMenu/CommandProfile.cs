using System;
using System.Collections.Generic;
using LORRIRIA.Chart.CustomMenu.ViewModels;

namespace LORRIRIA.Chart.CustomMenu
{
    /// <summary>
    /// A named toolbar layout: its areas with their groups and commands, and the saved view state.
    /// Profiles are compared by reference.
    /// </summary>
    [Serializable]
    public class CommandProfile
    {
        public CommandProfile()
        {
            Tree = new List<AreaDescriptor>();
            IsModifiable = true;
        }

        public string Name { get; set; }
        public List<AreaDescriptor> Tree { get; set; }
        public ProfileViewState ViewState { get; set; }
        public bool IsDefault { get; set; }
        public bool IsModifiable { get; set; }
    }
}
