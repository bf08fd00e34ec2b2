using System;
using System.Collections.Generic;
using LORRIRIA.Helpers;

namespace LORRIRIA.Chart.CustomMenu
{
    /// <summary>
    /// One command that a toolbar can hold. Id ties it to its view template and to the chart
    /// command it is bound to; saved profiles refer to it by Id.
    /// </summary>
    [Serializable]
    public class ItemDescriptor
    {
        public ItemDescriptor()
        {
            ContextItems = new List<ContextItemDescriptor>();
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public string ToolTip { get; set; }

        /// <summary>
        /// Kept as XmlUri so the profile file can store it; it converts to and from Uri.
        /// </summary>
        public XmlUri IconUri { get; set; }

        public List<ContextItemDescriptor> ContextItems { get; set; }
    }
}
