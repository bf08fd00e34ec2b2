/*
 * Plain settable container for command profiles, the chosen profile, offerable commands and group
 * icon URIs.
 */
using System.Collections.Generic;

namespace LORRIRIA.Chart.CustomMenu {
    public class CommandsConfiguration {
        public List<CommandProfile> Profiles { get; set; }
        /// <summary>
        /// Nothing here ties this to an entry of Profiles.
        /// </summary>
        public CommandProfile Selected { get; set; }
        public List<ItemDescriptor> AvailableCommands { get; set; }
        public List<System.Uri> GroupIcons { get; set; }
    }
}
