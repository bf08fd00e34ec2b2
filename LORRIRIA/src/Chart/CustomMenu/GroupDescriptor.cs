using System;
using System.Collections.Generic;
using LORRIRIA.Helpers;

namespace LORRIRIA.Chart.CustomMenu
{
    /// <summary>
    /// A named group of a toolbar. Children holds ItemDescriptor and GroupDescriptor nodes, which is
    /// why the profile file is written with both as extra types.
    /// </summary>
    [Serializable]
    public class GroupDescriptor
    {
        public GroupDescriptor()
        {
            Children = new List<object>();
        }

        public Id Id { get; set; }
        public string Name { get; set; }
        public string ToolTip { get; set; }
        public XmlUri IconUri { get; set; }
        public List<object> Children { get; set; }
    }
}
